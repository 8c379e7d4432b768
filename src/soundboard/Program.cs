/*
 * Runs the Windows Forms message loop on an STA thread, with Form1 as the main window.
 */
using System;
using System.Windows.Forms;

namespace soundboard
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
