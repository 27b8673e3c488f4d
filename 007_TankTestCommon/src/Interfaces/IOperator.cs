/*
 * Contract for an operator: name, certificate number, CertifiedTill date, signature path,
 * timestamp and an integer Active flag.
 */
using System;

namespace TankTest.Common.Interfaces
{
    public interface IOperator
    {
        int Id { get; set; }
        string Name { get; set; }
        string CertificateNum { get; set; }
        DateTime CertifiedTill { get; set; }
        string SignaturePath { get; set; }
        DateTime Datetime { get; set; }
        int Active { get; set; }
    }
}
