/*
 * Contract for a stored report template file and its creation time.
 */
using System;

namespace TankTest.Common.Interfaces
{
    public interface IReportTemplate
    {
        int Id { get; set; }
        DateTime CreatedOn { get; set; }
        string FileName { get; set; }
    }
}
