/*
 * A MeasurementBase subtype whose constructor sets category MTTTest and type USStatic.
 * VerifySelection counts this category, and TreeNode.Tests lists these first.
 */
using System.Xml.Serialization;
using TankTest.Common.Interfaces;
using TankTest.Common.Enums;
using TankTest.Common.Helpers;

namespace TankTest.Common
{
    [XmlType(Namespace = "http://www.garralia.example/common/schemas/tallalin/TankTest/TestMeasurementSummary")]
    public class TestMeasurementSummary : MeasurementBase
    {
        public TestMeasurementSummary()
        {
            MeasurementCategory = MeasurementCategory.MTTTest;
            MeasurementType = MeasurementType.USStatic;
        }
    }
}
