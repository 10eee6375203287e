/*
 * Runs FormMain as the application's main window on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace Q2CrNet
{
    //
    //  Program
    //
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run( new FormMain() );
        }
    }
}
