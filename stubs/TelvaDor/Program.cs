// A stand-in for the TelvaDor app, which can't run here. It takes a search the ways the add-in
// hands one on, on its command line or over its named pipe, and prints it to the standard
// output that it shares with whatever started it.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using DordeZo.OutlookAddin;

namespace TelvaDorStandIn
{
    public static class Program
    {
        /// <summary>--search QUERY or --quick, as the website build is started; no arguments, as the
        /// shell starts the Store build, and the search follows over the pipe.</summary>
        public static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "--search")
                return Print("search", args[1]);
            if (args.Length == 1 && args[0] == "--quick")
                return Print("quick", "");
            if (args.Length > 0)
            {
                Console.WriteLine("usage: TelvaDor.exe [--search QUERY | --quick]");
                return 2;
            }

            string name;
            try
            {
                name = Handoff.PipeName;
            }
            catch (Exception e)
            {
                // The name holds the user's Windows SID, which Mono can't give.
                Console.WriteLine("no pipe: its name can't be formed here: " + e.Message);
                return 1;
            }
            Console.WriteLine("listening on " + name);
            while (true)
            {
                // One connection a message: the add-in writes command, tab, query, then closes.
                using (var pipe = new NamedPipeServerStream(name, PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    using (var reader = new StreamReader(pipe, Encoding.UTF8))
                    {
                        var message = reader.ReadToEnd().Split(new[] { '\t' }, 2);
                        Print(message[0], message.Length > 1 ? message[1] : "");
                    }
                }
            }
        }

        private static int Print(string command, string query)
        {
            Console.WriteLine(command + "\t" + query);
            return 0;
        }
    }
}
