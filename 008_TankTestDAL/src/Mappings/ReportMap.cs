/*
 * Maps Report to tbl_report; a report's documents live in tbl_report_document rows that point back
 * to it through report_id.
 */
using FluentNHibernate.Mapping;
using TankTest.Common;

namespace TankTest.DAL.Mappings
{
    public class ReportMap : ClassMap<Report>
    {
        public ReportMap()
        {
            Table("tbl_report");
            Id(x => x.Id, "id");
            Map(x => x.GeneratedOn, "generated_on");
            // download_id is also the key column of DownloadMap's Reports collection, so this
            // property and the report's membership in a download share one column.
            Map(x => x.DownloadLogId, "download_id");
            Map(x => x.DocumentNumBase, "document_num_base");
            Map(x => x.SiteName, "site_name");
            Map(x => x.SiteAddress, "site_address");
            Map(x => x.Operator, "operator_name");

            // Documents load eagerly, for up to 20 reports per query, and saves and deletes
            // cascade to them.
            HasMany<ReportDocument>(x => x.Documents)
                .KeyColumn("report_id")
                .Cascade.All()
                .BatchSize(20)
                .Not.LazyLoad();

        }
    }
}
