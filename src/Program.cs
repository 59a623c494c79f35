using System;
using System.Windows.Forms;

namespace AutoFieldBatchUpdate
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application. The caller passes the drawing list file, the
        /// utility file and the active workbook's full name.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new AcBatchForm(args));
        }
    }
}
