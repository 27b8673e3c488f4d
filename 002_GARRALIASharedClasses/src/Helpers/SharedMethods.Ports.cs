using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;

namespace GARRALIA.SharedClasses.Helpers
{
    public static partial class SharedMethods
    {
        /// <summary>
        /// The serial ports of this PC in natural order: COM1, COM2, COM10.
        /// </summary>
        public static List<string> GetPortsName_Sort()
        {
            return SerialPort.GetPortNames()
                .OrderBy(p => Regex.Replace(p, @"\d+$", ""))
                .ThenBy(p => Regex.Match(p, @"\d+$").Value.PadLeft(10, '0'))
                .ToList();
        }
    }
}
