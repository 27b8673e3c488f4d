namespace GARRALIA.SharedClasses.Classes
{
    /// <summary>
    /// Enums of the web service client.
    /// </summary>
    public class WS_Enums
    {
        /// <summary>
        /// Which token or id the program obtains from the web service.
        /// </summary>
        public enum WSOrbtainTokenAndOrIdType
        {
            DynamicUpdate = 0
        }
    }
}
