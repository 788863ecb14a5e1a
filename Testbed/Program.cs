/*
 * Runs the test bed's main window on an STA thread until it closes.
 */
using System;
using System.Windows.Forms;

namespace Testbed
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new frmTestBed());
        }
    }
}
