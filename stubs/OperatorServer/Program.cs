// Replacement for the service-desk server that 001_AppClient talks to: the start. Listens on
// https://localhost:7801 unless `--urls <url>` says otherwise.
using System;

namespace OperatorServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = "https://localhost:7801";
            int at = Array.IndexOf(args, "--urls");
            if (at >= 0 && at + 1 < args.Length) url = args[at + 1];
            var app = ServerApp.Create(url);
            Console.WriteLine("OperatorServer listening on " + url);
            app.Run();
        }
    }
}
