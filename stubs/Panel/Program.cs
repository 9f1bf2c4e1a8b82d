// Starts the stand-in web panel (PanelServer): the address to listen on and the white list file
// come from the arguments.
using System;
using System.IO;
using System.Threading;

namespace Panel
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            string white_list_file = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "whitelist.json");
            new PanelServer(prefix, white_list_file).Start();
            Console.WriteLine("panel: listening at " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
