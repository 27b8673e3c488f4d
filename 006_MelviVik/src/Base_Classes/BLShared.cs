/*
 * Gives access to the program's default culture and to the current thread's formatting and UI
 * cultures; setting either one affects only the calling thread.
 */
using System.Globalization;
using System.Threading;

namespace MelviVik.Base_Classes
{
    /// <summary>
    /// The program's cultures: setting one applies it to the current thread.
    /// </summary>
    public static class BLShared
    {
        public static CultureInfo DefaultCulture
        {
            // Each read builds a new en-US CultureInfo instance.
            get { return new CultureInfo("en-US"); }
        }

        public static CultureInfo CurrentCulture
        {
            get { return Thread.CurrentThread.CurrentCulture; }
            set { Thread.CurrentThread.CurrentCulture = value; }
        }

        public static CultureInfo CurrentUICulture
        {
            get { return Thread.CurrentThread.CurrentUICulture; }
            set { Thread.CurrentThread.CurrentUICulture = value; }
        }
    }
}
