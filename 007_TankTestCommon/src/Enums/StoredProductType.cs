/*
 * Product stored in a tank: three petrol grades or diesel, with zero as Undefined.
 */
namespace TankTest.Common.Enums
{
    public enum StoredProductType
    {
        Undefined = 0,

        PetrolGreen = 1,
        PetrolSuper = 2,
        PetrolUnleaded = 3,

        Diesel = 4
    }
}
