using MelviVik.TALLALIN;

namespace MelviVik.Helpers
{
    static class Utils
    {
        /// <summary>
        /// Whether an update is running on this OnlineMode.
        /// </summary>
        public static bool GetStatusUpdateDevice(OnlineMode online)
        {
            return online.p_waitUpdateDevice;
        }
    }
}
