/*
 * The static constructor builds the TestResult template list once, from the byte-array entries of
 * the embedded TestResultTemplates resources. Each entry becomes a .docx item in the TestResult
 * folder under the template folder, with a rescue subfolder and the embedded bytes as default
 * content. Version and language come from the document's custom properties. TemplateRepository
 * walks Items to create and update the files on disk.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TankTest.BAL.ReportGenerator;
using TankTest.Common;
using TankTest.Common.Enums;

namespace TankTest.Document
{
    public static class TemplateConfig
    {
        #region Members
        public static List<TemplateConfigItem> Items;
        #endregion

        #region Constructor
        static TemplateConfig()
        {
            TemplateConfigItem templateConfigItem = null;
            Items = new List<TemplateConfigItem>();

            ReportDocumentType reportDocumentType = ReportDocumentType.TestResult;

            string documentPath = System.IO.Path.Combine(Settings.TemplateFolder, reportDocumentType.ToString());

            foreach (DictionaryEntry entry in TestResultTemplates.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, true))
            {
                // Only byte-array resources become templates; all other resource entries are
                // skipped.
                if (entry.Value.GetType().Name == "Byte[]")
                {
                    // Underscores in the key become " - ", so key "A_B" gives the file name "A -
                    // B.docx".
                    string file = ((string)entry.Key).Replace("_", " - ");
                    byte[] body = (byte[])entry.Value;

                    templateConfigItem = new TemplateConfigItem();

                    templateConfigItem.Extension = ".docx";
                    templateConfigItem.Path = documentPath;
                    templateConfigItem.RescuePath = System.IO.Path.Combine(templateConfigItem.Path, Settings.TemplateRescueFolderName);
                    templateConfigItem.DefaultFile = body;
                    templateConfigItem.DefaultFileName = file + templateConfigItem.Extension;

                    // read from custom properties of the embedded file
                    try
                    {
                        Dictionary<string, string> propertyList = FileProperties.GetCustomProperties(body);
                        if (propertyList.ContainsKey("TankTestTemplateVersion"))
                        {
                            int v;
                            // TryParse sets v to 0 on failure, so a non-numeric version becomes 0.
                            // Without the property, Version keeps its starting value.
                            int.TryParse(propertyList["TankTestTemplateVersion"], out v);
                            templateConfigItem.Version = v;
                        }
                        if (propertyList.ContainsKey("TankTestDocLang"))
                        {
                            templateConfigItem.LanguageCode = propertyList["TankTestDocLang"];
                        }

                    }
                    catch (Exception exc)
                    {
                        // The error is reported, and the item is still added below, just without
                        // the properties read here.
                        MessageBox.Show("Could not read properties from lib file " + file + Environment.NewLine + Environment.NewLine + exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    Items.Add(templateConfigItem);
                }
            }
        }
        #endregion
    }
}
