namespace MelviVik
{
    /// <summary>
    /// Steps of the sensor flasher around CheckerCommunication.
    /// </summary>
    public static class Checker
    {
        /// <summary>
        /// Waits until the sensor answers, from its application or its bootloader, so that Update
        /// can send "boot"; false when it does not answer in three tries.
        /// </summary>
        public static bool WaitForBootLoader(CheckerCommunication checker)
        {
            string serialId = string.Empty;
            for (int i = 0; i < 3; i++)
            {
                if (checker.IdentifySensor(ref serialId))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
