// Part of the stand-in for Outlook (see Host.cs): the program, reading typed commands.
using System;
using System.Threading;
using System.Windows.Forms;

namespace OutlookStandIn
{
    public static class Program
    {
        /// <summary>Starts Outlook with the add-in of the given ProgId, then runs one command a line
        /// from standard input on the UI thread until quit or the end of the input.</summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var host = new Host(Console.Out);
            host.Start(args.Length > 0 ? args[0] : "AllMailFound.OutlookSearch");

            // Commands are run on the UI thread, where the windows and the add-in live.
            var ui = new Control();
            ui.CreateControl();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    if (!(bool)ui.Invoke(new Func<bool>(() => host.Run(line))))
                        break;
                if (line == null)
                    ui.Invoke(new Action(host.Quit));
                ui.BeginInvoke(new Action(Application.ExitThread));
            }) { IsBackground = true }.Start();
            Application.Run();
        }
    }
}
