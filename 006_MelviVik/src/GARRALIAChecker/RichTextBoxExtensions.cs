/*
 * Adds a RichTextBox.AppendText overload that writes one line in a chosen colour, bold or regular,
 * optionally prefixed with the current local time, and scrolls to it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MelviVik.GARRALIAChecker
{
    public static class RichTextBoxExtensions
    {
        public static void AppendText(this RichTextBox box, string text, Color color, bool bold, bool displayDateTime = true)
        {
            try
            {
                // Selecting an empty range at the end makes the colour and font apply only to the
                // appended text, so earlier lines keep their own formatting.
                box.SelectionStart = box.TextLength;
                box.SelectionLength = 0;
                box.SelectionColor = color;
                box.SelectionFont = new Font(box.Font, bold ? FontStyle.Bold : 0);
                if (displayDateTime)
                    box.AppendText(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " - " + text + "\n");
                else
                    box.AppendText(text + "\n");
                box.ScrollToCaret();
            }
            catch (Exception msg)
            {
            }
        }
    }
}
