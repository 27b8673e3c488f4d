/*
 * A data record for an operator: name, certificate number, certified-till date, signature path, a
 * timestamp and an integer Active flag. Its members are virtual, and it carries an XML namespace
 * for serialization.
 */
using System;
using System.Xml.Serialization;
using TankTest.Common.Enums;
using TankTest.Common.Interfaces;

namespace TankTest.Common
{
    [XmlType(Namespace = "http://www.garralia.example/common/schemas/tallalin/TankTest/Operator")]
    public class Operator : IOperator
    {
        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
        public virtual string CertificateNum { get; set; }
        public virtual DateTime CertifiedTill { get; set; }
        public virtual string SignaturePath { get; set; }
        public virtual DateTime Datetime { get; set; }
        public virtual int Active { get; set; }
        public Operator()
        {
        }
    }
}
