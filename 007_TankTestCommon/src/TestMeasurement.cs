/*
 * A MeasurementBase subtype for a single test detail record. Its constructor sets category
 * MTTTestDetail and type USStatic, and it adds an integer MeasurementSummaryId.
 */
using System.Xml.Serialization;
using TankTest.Common.Interfaces;
using TankTest.Common.Enums;
using TankTest.Common.Helpers;

namespace TankTest.Common
{
    [XmlType(Namespace = "http://www.garralia.example/common/schemas/tallalin/TankTest/TestMeasurement")]
    public class TestMeasurement : MeasurementBase
    {
        public virtual int MeasurementSummaryId { get; set; }

        public TestMeasurement()
        {
            MeasurementCategory = MeasurementCategory.MTTTestDetail;
            MeasurementType = MeasurementType.USStatic;
        }
    }
}
