/*
 * Shows a borderless, centred splash window with an image and a label holding the latest logged
 * message. A 200 ms WinForms timer watches the open forms and closes the splash once another
 * visible, non-modal form appears. Both logger methods may be called from any thread: they re-post
 * themselves onto the form's UI thread and return quietly once the form is disposed.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SingletonLogger.Logger
{
    /// <summary>
    /// Start-up screen: shows the image and the last logged message until another window of the
    /// application shows that is not a dialog (the main window), then closes itself.
    /// </summary>
    public class SplashLogger : ILogObserver
    {
        private readonly Form m_form;
        private readonly Label m_label;
        private readonly Timer m_timer;

        public SplashLogger(Bitmap image)
        {
            m_form = new Form();
            m_form.FormBorderStyle = FormBorderStyle.None;
            m_form.StartPosition = FormStartPosition.CenterScreen;
            m_form.ShowInTaskbar = false;
            m_form.ClientSize = new Size(400, 250);
            m_form.BackgroundImage = image;
            m_form.BackgroundImageLayout = ImageLayout.Zoom;
            m_label = new Label();
            m_label.Dock = DockStyle.Bottom;
            m_form.Controls.Add(m_label);

            m_timer = new Timer();
            m_timer.Interval = 200;
            // Tick runs on the UI thread that created the timer, so it can read
            // Application.OpenForms directly; a modal dialog shown during start-up does not end
            // the splash.
            m_timer.Tick += delegate
            {
                if (Application.OpenForms.Cast<Form>().Any(f => f != m_form && f.Visible && !f.Modal))
                    Terminate();
            };
            m_form.Show();
            // Refresh paints at once, so the splash is visible before the message loop runs.
            m_form.Refresh();
            m_timer.Start();
        }

        public void LogMsg(string msg, Log.Level level)
        {
            if (m_form.IsDisposed)
                return;
            if (m_form.InvokeRequired)
            {
                m_form.BeginInvoke(new Action(() => LogMsg(msg, level)));
                return;
            }
            m_label.Text = msg;
            // The label is repainted immediately because the UI thread may be busy with start-up
            // work and not yet handling paint messages.
            m_label.Refresh();
        }

        public void Terminate()
        {
            if (m_form.IsDisposed)
                return;
            if (m_form.InvokeRequired)
            {
                m_form.BeginInvoke(new Action(Terminate));
                return;
            }
            m_timer.Stop();
            m_form.Close();
        }
    }
}
