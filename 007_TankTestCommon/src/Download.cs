/*
 * Holds one downloaded data set and finds its files on disk. GetDataPath joins Settings.DataFolder
 * with FolderName, and GetDbPath appends DbFile to that result, so both paths depend on those
 * properties being set first. GetReportSummary joins the summary line of each report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using TankTest.Common.Interfaces;

namespace TankTest.Common
{
    [XmlType(Namespace = "http://www.garralia.example/common/schemas/tallalin/TankTest/Download")]
    public class Download : IDownload
    {
        public virtual int Id { get; set; }
        public virtual string DbFile { get; set; }
        public virtual string FolderName { get; set; }
        public virtual long EquipmentNr { get; set; }
        public virtual DateTime DownloadedOn { get; set; }
        public virtual DateTime? LastEntry { get; set; }
        public virtual IList<IReport> Reports { get; set; }

        public virtual string GetDataPath()
        {
            return Path.Combine(Settings.DataFolder, FolderName);
        }

        public virtual string GetDbPath()
        {
            return Path.Combine(GetDataPath(), DbFile);
        }

        public virtual string GetReportSummary 
        { 
            get
            {
                string summary = "";

                // Reports must be non-null. An empty list gives an empty string, and every
                // summary, including the last one, ends with a newline.
                foreach (IReport item in Reports)
                {
                  summary += item.GetSummary() + Environment.NewLine;                    
                }

                return summary;
            }
        }

    }
}
