/*
 * Shows MainForm directly and checks three things. A logged message reaches its single rich text
 * box, UpdateProgressBar sets its single progress bar, and the constructor's licence path and
 * software code land in MainForm's static fields.
 */
using System.Linq;
using System.Windows.Forms;
using GARRALIA.SharedClasses.Classes;
using GARRALIA.SharedClasses.Enums;
using Xunit;

namespace MelviVik.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// Created behind the licence gate, as Program does after a valid licence.
        /// </summary>
        [Fact]
        public void MainFormShowsLogsAndMovesItsProgressBar()
        {
            using (MainForm form = new MainForm("license.xml", SoftwareCode.DynamicUpdater, WS_Enums.WSOrbtainTokenAndOrIdType.DynamicUpdate))
            {
                form.Show();
                form.LogMessageEvent("The sensor is already up-to-date.", true);
                form.UpdateProgressBar("Update in progress... Please wait!", 40);

                Assert.True(form.Visible);
                // The constructor is given DynamicUpdater, yet the static field is expected to
                // hold SDTdynamicUpdate.
                Assert.Equal(SoftwareCode.SDTdynamicUpdate, MainForm.SOFTWARECODE);
                Assert.Equal("license.xml", MainForm.licensePath);
                Assert.Contains("The sensor is already up-to-date.", form.Controls.OfType<RichTextBox>().Single().Text);
                Assert.Equal(40, form.Controls.OfType<ProgressBar>().Single().Value);
            }
        }
    }
}
