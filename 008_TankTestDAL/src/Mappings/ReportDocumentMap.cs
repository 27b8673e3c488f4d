/*
 * Maps ReportDocument to tbl_report_document and ties each document to its owning report through
 * report_id, the same key column ReportMap uses for its Documents.
 */
using FluentNHibernate.Mapping;
using TankTest.Common;

namespace TankTest.DAL.Mappings
{
    public class ReportDocumentMap : ClassMap<ReportDocument>
    {
        public ReportDocumentMap()
        {
            Table("tbl_report_document");
            Id(x => x.Id, "id");
            Map(x => x.GeneratedOn, "generated_on");
            Map(x => x.TreeNodeId, "tree_node_id");
            // The document type is stored as a plain integer column.
            Map(x => x.Type, "document_type").CustomType<int>();
            Map(x => x.DocumentNum, "document_num");
            Map(x => x.FileName, "file_name");
            Map(x => x.TemplateFilePath, "template_file_path");

            References<Report>(x => x.Report, "report_id");
        }
    }
}
