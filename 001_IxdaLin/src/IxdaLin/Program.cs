using System;
using System.Windows.Forms;

namespace IxdaLin
{
    static class Program
    {
        /// <summary>
        /// The report maker's start: it runs the main window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
