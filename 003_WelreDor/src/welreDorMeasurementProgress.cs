/*
 * Declares a void callback type carrying one integer percent value.
 */
namespace WelreDor
{
    public delegate void welreDorMeasurementProgress(int percent);
}
