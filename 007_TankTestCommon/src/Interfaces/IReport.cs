/*
 * Contract for a generated report linked to a download log by DownloadLogId, carrying site and
 * operator details, its documents and a text summary.
 */
using System;
using System.Collections.Generic;

namespace TankTest.Common.Interfaces
{
    public interface IReport
    {
        int Id { get; set; }
        DateTime GeneratedOn { get; set; }
        int DownloadLogId { get; set; }

        string DocumentNumBase { get; set; }
        string SiteName { get; set; }
        string SiteAddress { get; set; }
        string Operator { get; set; }
        IList<IReportDocument> Documents { get; set; }
        string GetSummary();
    }
}
