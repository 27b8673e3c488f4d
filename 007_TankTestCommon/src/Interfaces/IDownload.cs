/*
 * Contract for one download record: its database file and folder, the source equipment number,
 * when it was downloaded and last entry, and the reports attached to it.
 */
using System;
using System.Collections.Generic;

namespace TankTest.Common.Interfaces
{
    public interface IDownload
    {
        int Id { get; set; }
        string DbFile { get; set; } //"tanktest.db"
        string FolderName { get; set; }  //"2013-02-03 17h10m54s"
        long EquipmentNr { get; set; }
        DateTime DownloadedOn { get; set; }
        DateTime? LastEntry { get; set; }
        
        IList<IReport> Reports { get; set; }

        string GetDataPath();
        string GetDbPath();
        string GetReportSummary { get; }
    }
}
