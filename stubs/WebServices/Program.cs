// Stand-in for the outside servers that the program calls (licence server, map pictures, geocoding and
// geolocation): one small HTTP program on 127.0.0.1. The engine stand-in sends every UnityWebRequest here when
// WEB_STANDIN_URL is set (header X-Original-Host names the host the code asked for).
//   dotnet run --project stubs/WebServices -- [--port N] [--gazetteer FILE]
// The port may also come from the setting WEB_STANDIN_PORT; the default is 5080.
using System;
using System.Threading;

namespace WebServices
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5080;
            string envPort = Environment.GetEnvironmentVariable("WEB_STANDIN_PORT");
            if (!string.IsNullOrEmpty(envPort)) int.TryParse(envPort, out port);
            string gazetteer = null;

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length) int.TryParse(args[++i], out port);
                else if (args[i] == "--gazetteer" && i + 1 < args.Length) gazetteer = args[++i];
                else if (int.TryParse(args[i], out int p)) port = p;
            }

            StandInServer server;
            try
            {
                server = StandInServer.Start(port, gazetteer);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Web stand-in could not start on 127.0.0.1:" + port + ": " + e.Message);
                return 1;
            }

            Console.WriteLine("Web stand-in listening on " + server.BaseUrl);
            var stop = new ManualResetEventSlim(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            stop.Wait();
            server.Dispose();
            return 0;
        }
    }
}
