/*
 * Groups a report's generated documents with its site and operator details. The constructor starts
 * Documents as an empty list. ReportDocument's report-taking constructor appends to this list and
 * numbers each document from DocumentNumBase. GetSummary gives the line that
 * Download.GetReportSummary joins.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TankTest.Common.Interfaces;

namespace TankTest.Common
{
    [XmlType(Namespace = "http://www.garralia.example/common/schemas/tallalin/TankTest/Report")]
    public class Report : IReport
    {
        public virtual int Id { get; set; }
        public virtual DateTime GeneratedOn { get; set; }
        public virtual int DownloadLogId { get; set; }
        public virtual string DocumentNumBase { get; set; }
        public virtual string SiteName { get; set; }
        public virtual string SiteAddress { get; set; }
        public virtual string Operator { get; set; }
        public virtual IList<IReportDocument> Documents { get; set; }

        public Report()
        {
            Documents = new List<IReportDocument>();
        }

        public virtual string GetSummary()
        {
            return String.Format("{0}  {1}", DocumentNumBase, SiteName);
        }
    }

}
