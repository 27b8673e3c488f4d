/*
 * A MeasurementBase subtype whose constructor sets category MTTReference and type USStatic.
 * TreeNode.References selects these by type, and the MTTReference selection checks count them by
 * category.
 */
using System.Xml.Serialization;
using TankTest.Common.Interfaces;
using TankTest.Common.Enums;

namespace TankTest.Common
{
    [XmlType(Namespace = "http://www.garralia.example/common/schemas/tallalin/TankTest/ReferenceMeasurement")]
    public class ReferenceMeasurement : MeasurementBase
    {
        public ReferenceMeasurement()
        {
            MeasurementCategory = MeasurementCategory.MTTReference;
            MeasurementType = MeasurementType.USStatic;
        }
    }
}
