/*
 * Runs a TMountForm built from the port number passed as the first argument.
 */
using System;
using System.Windows.Forms;

namespace MountProc
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new TMountForm(int.Parse(args[0])));
        }
    }
}
