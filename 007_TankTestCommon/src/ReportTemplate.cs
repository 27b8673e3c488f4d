/*
 * Describes a report template file by name, full path and creation time. The FileInfo constructor
 * fills these from a file on disk, while the parameterless one leaves them for the caller or a
 * serializer to set.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using TankTest.Common.Interfaces;

namespace TankTest.Common
{
    [XmlType(Namespace = "http://www.garralia.example/common/schemas/tallalin/TankTest/ReportTemplate")]
    public class ReportTemplate : IReportTemplate
    {
        public virtual int Id { get; set; }
        public virtual DateTime CreatedOn { get; set; }
        public virtual string FileName { get; set; }
        public virtual string FullPath { get; set; }

        public ReportTemplate()
        {
        }

        public ReportTemplate(FileInfo fileInfo)
        {
            FileName = fileInfo.Name;
            FullPath = fileInfo.FullName;
            CreatedOn = fileInfo.CreationTime;
        }

    }
}
