/*
 * A data record of integer identification and version fields plus a DevDate timestamp. Its members
 * are virtual, and it carries an XML type namespace used when it is serialized.
 */
using System;
using System.Xml.Serialization;
using TankTest.Common.Interfaces;

namespace TankTest.Common
{
    [XmlType(Namespace = "http://www.garralia.example/common/schemas/tallalin/TankTest/PCInformation")]
    public class PCInformation : IPCInformation
    {
        public virtual int Id { get; set; }
        public virtual int SoftwareID { get; set; }
        public virtual int SoftwareMajor { get; set; }
        public virtual int SoftwareMinor { get; set; }
        public virtual int SQLiteVersion { get; set; }
        public virtual int Spare { get; set; }
        public virtual int SerialNumber { get; set; }
        public virtual DateTime DevDate { get; set; }
    }
}
