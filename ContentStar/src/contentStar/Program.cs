using System;
using System.Windows.Forms;

namespace contentStar
{
    public static class Program
    {
        /// <summary>
        /// Set before Run so getForm returns it while the window is running.
        /// </summary>
        private static MainWindow m_form;

        /// <summary>
        /// Windows Forms needs the UI thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            m_form = new MainWindow();
            Application.Run(m_form);
        }

        /// <summary>
        /// The main window, owner of the prompts (null when it isn't running)
        /// </summary>
        public static Form getForm()
        {
            return m_form;
        }
    }
}
