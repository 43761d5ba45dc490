using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContentStar
{
    /// <summary>
    /// The main window's log pane. Lines may be appended from any thread; with no window they go to the console.
    /// </summary>
    public class OutputWindow : RichTextBox
    {
        public enum MessageType
        {
            NORMAL,
            IMPORTANT,
            WARNING,
            ERROR
        }

        /// <summary>
        /// The last window constructed; every appendOutput call writes to it.
        /// </summary>
        private static OutputWindow m_instance;
        /// <summary>
        /// Indexed by MessageType, so its order must match the enum's.
        /// </summary>
        private static readonly Color[] m_colours = { Color.Black, Color.Blue, Color.DarkOrange, Color.Red };

        public OutputWindow()
        {
            ReadOnly = true;
            m_instance = this;
        }

        public static void appendOutput(string text, MessageType type)
        {
            appendOutput(text, type, false);
        }

        /// <summary>
        /// Append a line coloured by its type; refresh repaints the pane at once (for long jobs on the window's thread)
        /// </summary>
        public static void appendOutput(string text, MessageType type, bool refresh)
        {
            OutputWindow window = m_instance;
            if (window == null || window.IsDisposed)
            {
                Console.WriteLine("[" + type + "] " + text);
                return;
            }

            if (window.InvokeRequired)
            {
                // Posted to the window's thread and run again there; this call returns before the
                // line appears.
                window.BeginInvoke(new Action(() => appendOutput(text, type, refresh)));
                return;
            }

            // Caret at the end with nothing selected so the colour applies only to the appended
            // text.
            window.SelectionStart = window.TextLength;
            window.SelectionLength = 0;
            window.SelectionColor = m_colours[(int)type];
            window.AppendText(text.TrimEnd() + Environment.NewLine);
            window.ScrollToCaret();
            if (refresh)
            {
                window.Update();
            }
        }
    }
}
