/*
 * A MeasurementBase subtype whose constructor sets MeasurementType to USDynamic and leaves
 * MeasurementCategory Undefined. TreeNode.Tests collects these after the test summaries.
 */
using System.Xml.Serialization;
using TankTest.Common.Enums;

namespace TankTest.Common
{
    [XmlType(Namespace = "http://www.garralia.example/common/schemas/tallalin/TankTest/DynamicMeasurement")]
    public class DynamicMeasurement : MeasurementBase
    {
        public DynamicMeasurement()
        {
            MeasurementCategory = MeasurementCategory.Undefined;
            MeasurementType = MeasurementType.USDynamic;
        }
    }
}
