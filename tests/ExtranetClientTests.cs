/*
 * Tests the web-service client's update requests against a catalogue that holds one pcb serial id
 * and one firmware image, version 70001, for GARRALIA2xxSinoMus. The tests check which images a
 * device is offered, how an unknown device type and an unknown pcb id are answered, and whether
 * the internet check sees a server. Device builds a record that gives one version number for every
 * component, so a single number decides whether the 70001 image counts as newer.
 */
using System.Linq;
using GARRALIA.SharedClasses;
using GARRALIA.SharedClasses.Enums;
using GARRALIA.SharedClasses.Helpers;
using WebserviceInterface;
using Xunit;

namespace MelviVik.Tests
{
    /// <summary>
    /// The web-service client as OnlineMode and the checker update call it, against the Extranet stand-in.
    /// </summary>
    public class ExtranetClientTests
    {
        static ExtranetClientTests()
        {
            // The static constructor runs once, before the first test of the class, so every case
            // here reads this same catalogue.
            UpdateStandIn.SetCatalogue("extranet-tests",
                "pcb A1B2C3D4",
                "Firmware GARRALIA2xxSinoMus 70001 extranet-tests fw-70001.bin /home/ garralia270app");
        }

        private static GARRALIADeviceInfo Device(int version)
        {
            return new GARRALIADeviceInfo
            {
                p_DeviceType = DeviceType.GARRALIA2xxSinoMus, p_PcbSerialId = "A1B2C3D4",
                p_FirmwareVersionNo = version, firmwareVersionNo = version, p_KernelVersionNo = version, p_FpgaVersionNo = version,
                p_UbootVersionNo = version, p_WebServiceVersionNo = version, p_UpdatePackageVersionNo = version
            };
        }

        /// <summary>
        /// 70000 is older than the 70001 image, so the image is listed. 70001 equals it, so nothing
        /// is listed. 70002 is newer and gets the image only because force is true.
        /// </summary>
        [Theory]
        [InlineData(70000, false, true)]
        [InlineData(70001, false, false)]
        [InlineData(70002, true, true)]
        public void UpdateRequestListsTheImageWhenNewerOrForced(int deviceVersion, bool force, bool listed)
        {
            ExtranetProxyClient client = new ExtranetProxyClient(string.Empty, string.Empty, 123456, 987654321L);

            UpdateRequestResponse update = client.CreateDeviceUpdateRequest(Device(deviceVersion), Environment.Test, force, SoftwareCode.SDTdynamicUpdate, 100);

            Assert.True(update.isValid);
            // Even when nothing is listed, the response must be valid and its image list empty.
            if (!listed)
            {
                Assert.Empty(update.updateImages);
                return;
            }
            // Single also fails the test if the image is listed more than once.
            UpdateImage image = update.updateImages.Single(i => i.fileName == "fw-70001.bin");
            // The expected fullTargetFilePath joins the catalogue's '/home/' and 'garralia270app'
            // tokens with nothing between them. Host and credentials are not in the catalogue
            // line, yet they must still be filled in.
            Assert.Equal(new object[] { UpdateImageType.Firmware, 70001, "127.0.0.1", "update", "update", "extranet-tests", "/home/garralia270app" },
                new object[] { image.imageType, image.version, image.ftpHost, image.ftpUserName, image.ftpPassword, image.filePath, image.fullTargetFilePath });
        }

        [Fact]
        public void CheckerRequestAnswersWithTheImagesInTheResponseObjects()
        {
            HardwareUpdateRequest request = new HardwareUpdateRequest();
            request.deviceInfo = new GARRALIADeviceInfo { p_DeviceType = DeviceType.GARRALIA2xxSinoMus, firmwareVersionNo = 70000 };
            request.requestingSoftwareInfo.softwareCode = SoftwareCode.DynamicUpdate;
            request.updatingSoftwareInfo.versionNo = 5;

            // The cast below throws if the first response object is not an UpdateRequestResponse.
            ExtranetResponse response = new ExtranetProxy("", "", "GARRALIADynamicUpdate", true).CreateUpdateRequest(request);

            Assert.Equal(ExtranetResponse.Status.SUCCESS, response.status);
            Assert.Contains(((UpdateRequestResponse)response.objects[0]).updateImages, i => i.fileName == "fw-70001.bin");
        }

        [Fact]
        public void UnknownDeviceAnswersNoDevice()
        {
            // a device type no catalogue lists
            GARRALIADeviceInfo device = new GARRALIADeviceInfo { p_DeviceType = (DeviceType)200 };

            // force is true, yet the answer is still NODEVICE with no images, so forcing does not
            // get past the device lookup.
            UpdateRequestResponse update = new ExtranetProxyClient("", "", "").CreateDeviceUpdateRequest(device, Environment.Production, true);

            Assert.Equal("NODEVICE", update.statusCode);
            Assert.Empty(update.updateImages);
        }

        [Theory]
        [InlineData("A1B2C3D4", true)]
        [InlineData("FFFF0000", false)]
        public void PcbSerialIdIsRegisteredWhenTheCatalogueListsIt(string pcbSerialId, bool registered)
        {
            // Only the serial id in the catalogue's pcb line counts as registered. Any other id
            // must give false.
            Assert.Equal(registered, new ExtranetProxyClient("", "", 0, 0L).PcbSerialIdRegistered(pcbSerialId));
        }

        [Theory]
        [InlineData("http://127.0.0.1:8090/", true)]
        [InlineData("http://127.0.0.1:1/", false)]
        public void InternetConnectionIsThereWhenTheServerAnswers(string url, bool answers)
        {
            // For the loopback port 1 case the check must return false rather than throw. Port
            // 8090 must answer.
            Assert.Equal(answers, SharedMethods.CheckInternetConnection(url));
        }
    }
}
