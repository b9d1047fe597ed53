using System;
using System.Windows.Forms;

namespace MelleRen
{
  internal static class Program
  {
    /// <summary>
    /// MelleRen.exe [file port [-delete]]: with a file and a port the file is programmed (or
    /// deleted on the device) right after the start.
    /// </summary>
    [STAThread]
    private static void Main()
    {
      var args = Environment.GetCommandLineArgs();
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      Application.Run(args.Length >= 3 ? new MainScreen(args) : new MainScreen());
    }
  }
}
