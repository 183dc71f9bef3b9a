/*
 * Builds a fixed dialog that has a message, a bar that can be marquee or blocks, and no control
 * box, so only End closes it. End and the Shown handler share _ended under _lock. If End finds a
 * window handle, it queues Close on the UI thread; otherwise Shown sees the flag and closes the
 * dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Welsaro.Components.Forms.Progress
{
    /// <summary>
    /// A small modal progress dialog. End may come from any thread, before or after the dialog is
    /// up, and closes it in every order.
    /// </summary>
    public class ProgressWindow : Form
    {
        private readonly object _lock = new object();
        /// <summary>
        /// This is set only by End and never cleared.
        /// </summary>
        private bool _ended;

        public ProgressWindow(string title, string message, bool marquee, bool topMost)
        {
            Text = title;
            TopMost = topMost;
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(320, 70);
            Controls.Add(new Label { Text = message, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            Controls.Add(new ProgressBar { Dock = DockStyle.Bottom, Style = marquee ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks });
            Shown += (sender, e) =>
            {
                lock (_lock)
                {
                    if (_ended)
                        Close();
                }
            };
        }

        public void End()
        {
            lock (_lock)
            {
                _ended = true;
                // BeginInvoke needs a handle, so until one exists the Shown handler does the
                // closing.
                if (IsHandleCreated)
                    BeginInvoke(new Action(Close));
            }
        }
    }
}
