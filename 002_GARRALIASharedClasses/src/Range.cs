namespace GARRALIA.SharedClasses
{
    /// <summary>
    /// Versions from min to max, both included.
    /// </summary>
    public class Range
    {
        public int min;
        public int max;
    }
}
