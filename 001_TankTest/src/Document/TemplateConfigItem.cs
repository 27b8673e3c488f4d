/*
 * A plain settings holder describing a document template: its extension, folder paths, default
 * file name and bytes, version number and language code.
 */
using System.IO;
using System.Resources;
using System;
namespace TankTest.Document
{
    public class TemplateConfigItem
    {

        #region Properties
        public string Extension
        {
            get;
            set;
        }

        public string Path
        {
            get;
            set;
        }

        public string RescuePath
        {
            get;
            set;
        }

        public string DefaultFileName
        {
            get;
            set;
        }

        public string DefaultFilePath
        {
            get
            {
                // Path.Combine throws on a null Path or DefaultFileName, and a rooted
                // DefaultFileName replaces Path entirely.
                return System.IO.Path.Combine(Path, DefaultFileName);
            }
        }

        public byte[] DefaultFile
        {
            get;
            set;
        }

        public int Version
        {
            get;
            set;
        }

        public string LanguageCode
        {
            get;
            set;
        }
        #endregion
    }
}
