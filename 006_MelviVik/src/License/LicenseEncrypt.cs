/*
 * Derives a numeric hardware code from the machine's processor ID, or the system product UUID if
 * there is none, combined with the C: volume serial. It also checks an update licence number
 * against a serial number and a hardware code. GenerateHardwareCode reads these values through WMI
 * and folds two hex prefixes together with Shake. VerifyUpdateLicenceCode runs the serial through
 * ShakeUpdate, keyed by the hardware code, and compares the result modulo 1000000000 with the
 * licence. The class keeps no state, so its methods can be called in any order.
 */
using System;
using System.Management;

namespace MelviVik.License
{
    class LicenseEncrypt
    {
        public LicenseEncrypt()
        {
        }

        /// <summary>
        /// Generates a Hardware code based on processor ID and Volume Serial number.
        /// </summary>
        /// <param name="hwc">Generated hardware code</param>
        public void GenerateHardwareCode(out int hwc)
        {
            string processorId = string.Empty;
            string volumeSerial = string.Empty;

            ManagementClass managClass = new ManagementClass("win32_processor");

            // Only the first processor instance is read; a null ID stops the loop and leaves
            // processorId empty, so the UUID fallback runs.
            foreach (ManagementObject managObj in managClass.GetInstances())
            {
                if (managObj.Properties["processorID"].Value == null)
                    break;

                processorId = managObj.Properties["processorID"].Value.ToString();
                break;
            }

            if (processorId == string.Empty)
            {
                ManagementClass mc = new ManagementClass("Win32_ComputerSystemProduct");
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    if (mo.Properties["UUID"].Value == null)
                        break;

                    processorId = mo.Properties["UUID"].Value.ToString();
                    break;
                }
            }

            string drive = "C";
            ManagementObject dsk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + drive + @":""");
            dsk.Get();
            volumeSerial = dsk["VolumeSerialNumber"].ToString();

            // Each value contributes its first seven hex digits, so a string shorter than seven
            // characters, or with non-hex characters there, throws. Example: "1234567…" gives
            // 0x1234567 = 19088743 and "00ABCDEF" gives 0x00ABCDE = 703710, which Shake XORs to
            // 0x129F9B9 = 19528121.
            int p1 = Convert.ToInt32(processorId.Substring(0, 7), 16);
            int p2 = Convert.ToInt32(volumeSerial.Substring(0, 7), 16);

            int p3 = Shake(p1, p2);

            hwc = p3 % 1000000000;
        }


        /// <summary>
        /// Verifies a license code against the Update Licence Key using a Serial number and Hardware Key.
        /// </summary>
        public bool VerifyUpdateLicenceCode(int serialNr, int hwc, Int64 licence)
        {
            int seed = serialNr;

            ShakeUpdate(ref seed, hwc);

            if ((seed % 1000000000) == licence)
                return true;
            else
                return false;
        }


        /// <summary>
        /// Runs fourteen rounds, each XORing bits 15, 8, 13 and 20 of the value, shifting left by
        /// one and appending that bit; a seed of 256 has only bit 8 set, so round one gives 513.
        /// The last seven rounds also XOR each tap with the same bit of key1, so only those four
        /// bits of key1 affect the result.
        /// </summary>
        private void ShakeUpdate(ref int seed, int key1)
        {
            int buffer;
            int seed2;
            int seed3;
            int seed4;
            int sum;

            int resSeed = seed;

            for (int x = 0; x < 7; x++)
            {
                seed2 = resSeed >> 15;
                seed2 &= 1;
                seed3 = resSeed >> 8;
                seed3 &= 1;
                seed4 = resSeed >> 13;
                seed4 &= 1;
                buffer = resSeed >> 20;
                buffer &= 1;
                sum = seed2 ^ seed3 ^ seed4 ^ buffer;

                // The left shift drops high bits without an exception and can make resSeed
                // negative, which the final Math.Abs undoes, except for int.MinValue, where it
                // throws OverflowException.
                resSeed <<= 1;
                resSeed += sum;
            }

            for (int x = 0; x < 7; x++)
            {
                seed2 = resSeed >> 15;
                seed2 &= 1;
                seed2 ^= (key1 >> 15) & 1;
                seed3 = resSeed >> 8;
                seed3 &= 1;
                seed3 ^= (key1 >> 8) & 1;
                seed4 = resSeed >> 13;
                seed4 &= 1;
                seed4 ^= (key1 >> 13) & 1;
                buffer = resSeed >> 20;
                buffer &= 1;
                buffer ^= (key1 >> 20) & 1;
                sum = seed2 ^ seed3 ^ seed4 ^ buffer;

                resSeed <<= 1;
                resSeed += sum;
            }

            seed = Math.Abs(resSeed);
        }

        /// <summary>
        /// Both inputs come from seven hex digits, so the XOR lies between 0 and 268435455.
        /// </summary>
        private int Shake(int key1, int key2)
        {
            return Math.Abs(key1 ^ key2);
        }

    }
}
