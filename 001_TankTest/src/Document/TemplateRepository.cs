/*
 * Puts the TestResult template files on disk and keeps them current. The static constructor runs
 * Init once, before Get is first used. For each configured item, Init creates the folder, writes
 * the embedded default if it is missing, and backs up then replaces an older-version default. It
 * can also refresh a read-only rescue copy. Get wraps every .docx in the TestResult folder as a
 * report template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using TankTest.Common;
using TankTest.Common.Interfaces;
using TankTest.Common.Enums;
using TankTest.BAL.ReportGenerator;
using TankTest.BAL.Translation;
using System.Windows.Forms;
using TankTest.BAL;

namespace TankTest.Document
{
    public class TemplateRepository
    {
        #region Constructor

        /// <summary>
        /// Runs before the first access to any static member; if Init throws, later access to this
        /// type fails with TypeInitializationException.
        /// </summary>
        static TemplateRepository()
        {
            Init();
        }

        #endregion

        #region Methods

        private static void Init()
        {
            // Set when any default file is replaced, so the user gets one notice after the loop
            // instead of one per template.
            bool migrated = false;

            try
            {
                foreach (TemplateConfigItem templateConfigItem in TemplateConfig.Items)
                {
                    #region init path

                    if (!Directory.Exists(templateConfigItem.Path))
                    {
                        Directory.CreateDirectory(templateConfigItem.Path);
                    }

                    #endregion

                    #region init default file

                    if (!File.Exists(templateConfigItem.DefaultFilePath))
                    {
                        // If the default file does not exist its created from the embedded template file
                        File.WriteAllBytes(templateConfigItem.DefaultFilePath, templateConfigItem.DefaultFile);
                    }
                    else
                    {
                        try
                        {
                            int templateDocVersion;
                            // A version that does not parse becomes 0, so any embedded template
                            // with a Version above 0 replaces such a file.
                            int.TryParse(FileProperties.GetCustomProperty(templateConfigItem.DefaultFilePath, "TankTestTemplateVersion"), out templateDocVersion); 
                            if (templateDocVersion < templateConfigItem.Version)
                            {
                                // Files version is less than the embedded one. Creates a backup of the current one and creates a new version
                                string newFileName = Path.GetFileNameWithoutExtension(templateConfigItem.DefaultFileName) + " (backup " + DateTime.Now.ToString(Settings.FileAndFolderTimestampFormat) + ")" + templateConfigItem.Extension;
                                // Moving first keeps the user's edited file in the same folder
                                // under a timestamped name, such as "A - B (backup
                                // <timestamp>).docx", before the embedded bytes are written.
                                File.Move(templateConfigItem.DefaultFilePath, Path.Combine(templateConfigItem.Path, newFileName));
                                File.WriteAllBytes(templateConfigItem.DefaultFilePath, templateConfigItem.DefaultFile);
                                migrated = true;
                            }
                        }
                        catch (Exception exc)
                        {
                            // A failed check or migration for one template is reported, and the
                            // loop goes on to the next.
                            MessageBox.Show(Labels.Templates_MigratedErrMsg + templateConfigItem.DefaultFileName + Environment.NewLine + Environment.NewLine + exc.Message, Labels.Templates_MigratedErrCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }

                    if (TankTest.BAL.Properties.Settings.Default.UseTemplateRescueFolder)
                    {
                        #region init rescue file

                        try
                        {
                            if (!Directory.Exists(templateConfigItem.RescuePath))
                            {
                                Directory.CreateDirectory(templateConfigItem.RescuePath);
                            }

                            string rescueFilePath = Path.Combine(templateConfigItem.RescuePath, templateConfigItem.DefaultFileName);

                            if (File.Exists(rescueFilePath))
                            {
                                // Rescue copies are left read-only by the step below, and
                                // WriteAllBytes cannot overwrite a read-only file, so the flag is
                                // cleared first.
                                File.SetAttributes(rescueFilePath, File.GetAttributes(rescueFilePath) & ~FileAttributes.ReadOnly);
                            }

                            File.WriteAllBytes(rescueFilePath, templateConfigItem.DefaultFile);
                            // Sets ReadOnly as the only attribute, so the copy resists edits but
                            // is rewritten from the embedded bytes on each Init while the setting
                            // is on.
                            File.SetAttributes(rescueFilePath, FileAttributes.ReadOnly);
                        }
                        catch(Exception)
                        {
                            // Do not do anything. Failing to create a rescue file is not a critical issue
                        }
                        #endregion
                    }
                    #endregion
                }

                if (migrated)
                {
                    MessageBox.Show(Labels.Templates_MigratedMsg, Labels.Templates_MigratedCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        #endregion

        #region Get

        public static IList<IReportTemplate> Get()
        {
            IList<IReportTemplate> reportTemplateList = new List<IReportTemplate>();

            // The same folder TemplateConfig gives each item; it is created again if it was
            // removed after Init.
            string documentPath = System.IO.Path.Combine(Settings.TemplateFolder, ReportDocumentType.TestResult.ToString());

            if (!Directory.Exists(documentPath))
            {
                Directory.CreateDirectory(documentPath);
            }

            DirectoryInfo directory = new DirectoryInfo(documentPath);

            // Only the top folder is searched, so backups made by Init are listed, while rescue
            // copies in their subfolder are not.
            foreach (FileInfo file in directory.GetFiles("*.docx"))
            {
                ReportTemplate reportTemplate = new ReportTemplate(file);

                reportTemplateList.Add(reportTemplate);
            }
            return reportTemplateList;
        }
        #endregion
    }
}
