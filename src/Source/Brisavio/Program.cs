using System;
using System.Windows.Forms;

namespace MainNamespace
{
    static class Program
    {
        public const string appName = "Ellador logging client";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
