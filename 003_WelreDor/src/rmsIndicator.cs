/// <summary>
/// Value of the internal RMS calculation 
/// </summary>

namespace WelreDor
{
    /// <summary>
    /// rmsNotValid is -1, so treating the value as a level must check for it before comparing.
    /// </summary>
    public enum rmsIndicator
    {
        rmsNotValid = -1,
        rmsLow = 0,
        rmsOk = 1,
        rmsHigh = 2
    };
}
