/*
 * Role of a tree node: root, parent or measurement, with RootNode as zero.
 */
namespace TankTest.Common.Enums
{
    public enum TreeNodeType
    {
        RootNode = 0,
        ParentNode = 1,
        MeasurementNode = 2
    }
}
