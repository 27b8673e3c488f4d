using System.Drawing;

namespace GARRALIA.SharedClasses.Style
{
    /// <summary>
    /// The colours the GARRALIA programs give their buttons.
    /// </summary>
    public static class Colors
    {
        public static readonly Color ORANGE_GENERAL = Color.FromArgb(243, 146, 0);
        public static readonly Color BLUE_LIGHT_GENERAL = Color.FromArgb(0, 133, 202);
        public static readonly Color BLUE_DARK_GENERAL = Color.FromArgb(0, 61, 121);
    }
}
