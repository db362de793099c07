/*
 * Entry point: starts the main window on an STA thread and keeps it in the static frm, which the
 * tests also replace and read.
 */
using System;
using System.Windows.Forms;

namespace Evrilix
{
    public static class Program
    {
        public static MainForm frm;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            frm = new MainForm();
            Application.Run(frm);
        }
    }
}
