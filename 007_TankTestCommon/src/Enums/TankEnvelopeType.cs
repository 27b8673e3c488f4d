/*
 * Tank envelope kind, Simple or Double, with zero as Undefined.
 */
namespace TankTest.Common.Enums
{
    public enum TankEnvelopeType
    {
        Undefined = 0,
        Simple = 1,
        Double = 2
    }
}
