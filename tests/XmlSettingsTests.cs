/*
 * Tests the XML setting classes against fresh files from TestFiles.NewDbFile, plus the device
 * address, user and password that Utils picks per device family. Most tests write through one
 * instance and read back through a new one, so values must come from the file. Private members are
 * reached by reflection: the element writer of MelviVik.XML.XML and the static setting caches of
 * SysConfigBusinessLogic. The system config test deletes its files and clears the caches again, so
 * later tests see neither proxy nor forced update.
 */
using System.IO;
using System.Reflection;
using System.Xml;
using GARRALIA.SharedClasses.Enums;
using GARRALIA.SharedClasses.Helpers;
using MelviVik.Business;
using MelviVik.License;
using MelviVik.SystemConfig;
using MelviVik.XML;
using Xunit;

namespace MelviVik.Tests
{
    [Collection("Settings")]
    public class XmlSettingsTests
    {
        [Fact]
        public void DeviceConnectionStoresAndLoadsTheDeviceAddress()
        {
            string file = TestFiles.NewDbFile("deviceConnection.xml");
            // Stored by one instance and loaded by a new one, so the address must have been
            // written to the file.
            new XMLDeviceConnection(file).StoreGARRALIA270IP("127.0.0.2");

            string ip = null;
            Assert.True(new XMLDeviceConnection(file).LoadGARRALIA270IP(ref ip));
            Assert.Equal("127.0.0.2", ip);
        }

        [Fact]
        public void NewConfigurationFileTakesOneElementAfterAnother()
        {
            string file = TestFiles.NewDbFile("config.xml");
            MelviVik.XML.XML xml = new MelviVik.XML.XML(file);
            // WriteElement is non-public, so it is reached by reflection and invoked with the
            // element name and its value.
            MethodInfo writeElement = typeof(MelviVik.XML.XML).GetMethod("WriteElement", BindingFlags.NonPublic | BindingFlags.Instance);

            xml.OpenDocument();
            writeElement.Invoke(xml, new object[] { "Language", "de" });
            writeElement.Invoke(xml, new object[] { "Environment", "Test" });

            XmlDocument saved = new XmlDocument();
            saved.Load(file);
            Assert.Equal("GARRALIAUpdaterConfiguration", saved.DocumentElement.Name);
            // Both elements must sit directly under the root; joining their texts checks both
            // values in one assertion.
            Assert.Equal("de Test", saved.DocumentElement["Language"].InnerText + " " + saved.DocumentElement["Environment"].InnerText);
        }

        [Theory]
        [InlineData("<Device><Information><FirmwareVersion Value=\"905\"/><EqNr Value=\"4711\"/></Information>"
            + "<Apps><App name=\"garralia280\" process_id=\"321\"/></Apps></Device>")]
        [InlineData("<DeviceInformation><FirmwareVersion>905</FirmwareVersion><EqNr>4711</EqNr><ProcesID>321</ProcesID></DeviceInformation>")]
        public void DeviceInfoReadsBothLayouts(string content)
        {
            string file = TestFiles.NewDbFile("device.xml");
            File.WriteAllText(file, content);
            XMLDeviceInfo info = new XMLDeviceInfo(file);

            info.LoadDeviceInfo();

            // The first layout keeps values in Value attributes and the process id on the App
            // element; the second keeps them as element text with the id in ProcesID.
            Assert.Equal(new[] { "905", "4711", "321" }, new[] { info.p_firmwareVersion, info.p_eqNr, info.p_processId });
        }

        [Fact]
        public void SystemConfigSavesAndReadsProxyAndOptions()
        {
            // Created first, so the saves have a folder to write into.
            Directory.CreateDirectory(BusinessLogic.p_DynamicUpdateFolder);
            SysConfigBusinessLogic config = new SysConfigBusinessLogic();
            config.SaveProxySetting(new ProxySetting { ProxySettingsEnabled = true, Address = "proxy.local", Port = "3128" });
            config.SaveOptionsSetting(new OptionsSetting { ForceUpdate = true });
            // Forget the cached values, so the getters read the files.
            ForgetCachedSettings();

            try
            {
                // A new instance plus the cleared caches make the getters read the files just
                // written.
                config = new SysConfigBusinessLogic();
                Assert.True(config.ProxySetting.ProxySettingsEnabled);
                Assert.Equal("proxy.local:3128", config.ProxySetting.Address + ":" + config.ProxySetting.Port);
                Assert.True(config.OptionsSetting.ForceUpdate);
            }
            finally
            {
                // The proxy and the forced update would reach the update tests that follow.
                File.Delete(BusinessLogic.p_ProxySettingFileName);
                File.Delete(BusinessLogic.p_OptionsSettingFileName);
                // Cleared again after the deletes, so no cached proxy or option outlives this
                // test.
                ForgetCachedSettings();
            }
        }

        /// <summary>Forgets the proxy and options settings cached by SysConfigBusinessLogic, so they are read from their files again.</summary>
        internal static void ForgetCachedSettings()
        {
            // Both fields are static, hence the null target; if a field name does not match,
            // GetField returns null and SetValue throws a NullReferenceException.
            typeof(SysConfigBusinessLogic).GetField("_proxySetting", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(SysConfigBusinessLogic).GetField("_optionsSetting", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void LicenceFileWithTheLegacyRootIsRenamed()
        {
            string file = TestFiles.NewDbFile("license.xml");
            // Written with the older root element; loading is expected to read the serial and also
            // rewrite the file under the current root name.
            File.WriteAllText(file, "<UltraWaveAnalysisConfiguration><LicenseParameters><Serial>123456</Serial></LicenseParameters></UltraWaveAnalysisConfiguration>");
            XMLLicenseInfo xml = new XMLLicenseInfo(file);
            LicenseInfo info = new LicenseInfo();

            xml.OpenDocument();
            xml.LoadLicenceParameters(ref info);

            Assert.Equal("123456", info.p_SerialNr);
            XmlDocument saved = new XmlDocument();
            saved.Load(file);
            Assert.Equal("GARRALIAUpdaterConfiguration", saved.DocumentElement.Name);
        }

        [Theory]
        [InlineData(DeviceFamilyType.TALLALIN, "127.0.0.2 root tallalin")]
        [InlineData(DeviceFamilyType.Family_GARRALIA2xxs, "127.0.0.2 root tallalin")]
        [InlineData(DeviceFamilyType.GARRALIA340, "127.0.0.3 root garralia340")]
        [InlineData(DeviceFamilyType.Rapsody, "127.0.0.4 pi raspberry")]
        [InlineData(DeviceFamilyType.GARRALIA300, "127.0.0.4 pi raspberry")]
        [InlineData(DeviceFamilyType.Checker, "  ")]
        public void DeviceSettingsFollowTheFamilyGroup(DeviceFamilyType family, string expected)
        {
            // Address, user and password joined by spaces; families in one group give the same
            // three values, and Checker's "  " means all three are empty.
            Assert.Equal(expected, Utils.GetDeviceIPAdresse(family) + " " + Utils.GetDeviceUser(family) + " " + Utils.GetDevicePwd(family));
        }
    }
}
