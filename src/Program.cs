using System;
using System.Windows.Forms;

namespace AutoUpdater
{
    static class Program
    {
        // Start the updater with the url of the update zip
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new Form1(args[0]));
        }
    }
}
