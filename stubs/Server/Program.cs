// Replacement of the app's REST server (and map image server) for local runs and tests: the
// command line, `dotnet run --project stubs/Server -- --port N [--min-version V] [--page-size K]
// [--notification-page URL]`.
using System;
using System.Threading;

namespace ServerReplacement
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8000;
            string min_version = "1.0.0";
            int page_size = 10;
            string notification_page_url = null;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                if (args[i] == "--port" && int.TryParse(value, out port) && port >= 0 && port <= 65535)
                {
                    i++;
                }
                else if (args[i] == "--min-version" && value != null)
                {
                    min_version = value;
                    i++;
                }
                else if (args[i] == "--page-size" && int.TryParse(value, out page_size) && page_size > 0)
                {
                    i++;
                }
                else if (args[i] == "--notification-page" && value != null)
                {
                    notification_page_url = value;
                    i++;
                }
                else
                {
                    Console.Error.WriteLine("usage: --port N [--min-version V] [--page-size K] [--notification-page URL]");
                    return 2;
                }
            }
            RestServer server = RestServer.Start(port, min_version, page_size);
            server.log_requests = true;
            server.notification_page_url = notification_page_url;
            Console.WriteLine("server listening on " + server.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
