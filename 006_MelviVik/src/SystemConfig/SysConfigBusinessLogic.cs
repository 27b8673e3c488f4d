using System.IO;
using System.Xml.Serialization;
using MelviVik.Business;

namespace MelviVik.SystemConfig
{
    /// <summary>
    /// SysConfigBusinessLogic class manages the read and save actions of data to a XML file.
    /// </summary>
    public class SysConfigBusinessLogic
    {
        /// <summary>
        /// Static caches shared by all instances. Once a setting is loaded or saved its file is not
        /// read again, so later changes to the file are not seen.
        /// </summary>
        private static ProxySetting _proxySetting;
        private static OptionsSetting _optionsSetting;

        /// <summary>
        /// Saves the properties of ProxySetting class to a XML file.
        /// </summary>
        public bool SaveProxySetting(ProxySetting setting)
        {
            bool result = false;

            // A null setting returns false and leaves both the cache and the file unchanged.
            if (setting != null)
            {
                // The cache is updated before writing, so if the write throws, the cache holds the
                // new setting and the file does not.
                _proxySetting = setting;

                XmlSerializer serializer = new XmlSerializer(typeof(ProxySetting));
                // StreamWriter overwrites any existing file.
                TextWriter writer = new StreamWriter(BusinessLogic.p_ProxySettingFileName);

                serializer.Serialize(writer, _proxySetting);

                writer.Close();

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Gets the saved proxy setting.
        /// </summary>
        public ProxySetting ProxySetting
        {
            get
            {
                FileStream fs = null;

                // A missing file leaves the cache null, so the file check repeats on every get and
                // the getter returns null.
                if (_proxySetting == null)
                {
                    if (File.Exists(BusinessLogic.p_ProxySettingFileName))
                    {
                        
                        XmlSerializer serializer = new XmlSerializer(typeof(ProxySetting));
                        fs = new FileStream(BusinessLogic.p_ProxySettingFileName, FileMode.Open, FileAccess.Read);

                        try
                        {
                            // Call the Deserialize method to restore the object's state.
                            _proxySetting = (ProxySetting)serializer.Deserialize(fs);
                        }
                        finally
                        {
                            // The stream is closed even when deserialising fails. The exception
                            // still reaches the caller and the cache stays null.
                            fs.Close();
                        }

                    }
                }

                return _proxySetting;
            }
        }

        /// <summary>
        /// Saves the properties of OptionsSetting class to a XML file.
        /// </summary>
        public bool SaveOptionsSetting(OptionsSetting setting)
        {
            bool result = false;

            // Same rules as SaveProxySetting: a null setting returns false, and otherwise the
            // cache is set before the file is overwritten.
            if (setting != null)
            {
                _optionsSetting = setting;

                XmlSerializer serializer = new XmlSerializer(typeof(OptionsSetting));
                TextWriter writer = new StreamWriter(BusinessLogic.p_OptionsSettingFileName);

                serializer.Serialize(writer, _optionsSetting);

                writer.Close();

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Gets the saved options setting.
        /// </summary>
        public OptionsSetting OptionsSetting
        {
            get
            {
                FileStream fs = null;

                // Same loading rules as ProxySetting: a missing file gives null, and a file that
                // cannot be deserialised throws and leaves the cache null.
                if (_optionsSetting == null)
                {
                    if (File.Exists(BusinessLogic.p_OptionsSettingFileName))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(OptionsSetting));
                        fs = new FileStream(BusinessLogic.p_OptionsSettingFileName, FileMode.Open, FileAccess.Read);

                        try
                        {
                            // Call the Deserialize method to restore the object's state.
                            _optionsSetting = (OptionsSetting)serializer.Deserialize(fs);
                        }
                        finally
                        {
                            fs.Close();
                        }
                    }
                }

                return _optionsSetting;
            }

        }
    }
}
