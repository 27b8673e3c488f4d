/*
 * Maps Download to tbl_download, with integer and date columns given explicit SQL types, and links
 * each download to the reports whose download_id column holds its id.
 */
using FluentNHibernate.Mapping;
using TankTest.Common;

namespace TankTest.DAL.Mappings
{
    public class DownloadMap : ClassMap<Download>
    {
        public DownloadMap()
        {
            Table("tbl_download");
            Id(x => x.Id, "id").CustomSqlType("INTEGER");
            Map(x => x.DbFile, "db_file");
            Map(x => x.FolderName, "folder_name");
            Map(x => x.EquipmentNr, "equipmentnr").CustomSqlType("INTEGER");
            Map(x => x.DownloadedOn, "downloaded_on").CustomSqlType("DATETIME");
            Map(x => x.LastEntry, "last_entry").CustomSqlType("DATETIME");


            // Reports load eagerly with one subselect for all loaded downloads, and every save or
            // delete of a download cascades to them.
            HasMany<Report>(x => x.Reports)
                .KeyColumn("download_id")
                .Cascade.All()
                .Fetch.Subselect()
                .Not.LazyLoad();
        }
    }
}
