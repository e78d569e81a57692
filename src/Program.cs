/*
 * Runs a GameForm as the program's main window until it closes.
 */
using System;
using System.Windows.Forms;

namespace Dog_Whistle
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new GameForm());
        }
    }
}
