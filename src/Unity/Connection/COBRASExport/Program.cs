using System;
using System.Windows.Forms;

namespace Calranex.Unity.Connection.COBRASExport
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            ApplicationCommandLineFunctions.CommandLineArguments = string.Join(" ", args);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(FormRemoteLoginForm.Default);
        }
    }
}
