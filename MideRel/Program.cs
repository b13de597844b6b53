using System;
using System.Windows.Forms;

namespace MideRel
{
    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment for the form's message loop.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new frmAlwaysProtect());
        }
    }
}
