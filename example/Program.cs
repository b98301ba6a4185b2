using System;
using System.IO;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The start: builds the scene, points the app at the server given by --server, runs the
    /// frame loop and reads commands from standard input, one a line.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string server_url = "http://127.0.0.1:8765";
            bool dev_login = Array.IndexOf(args, "--dev-login") >= 0;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--server")
                {
                    server_url = args[i + 1];
                }
            }

            Host.Init();
            // The phone the app runs on has a rear camera and a gyroscope, and is held upright.
            Devices.AddWebCam("rear camera", false);
            Devices.SetGyro(Quaternion.Euler(90f, 0f, 0f));
            Devices.persistent_data_path = Path.Combine(Path.GetTempPath(), "example-app-data");
            Directory.CreateDirectory(Devices.persistent_data_path);
            Scene scene = Scene.Build(server_url, dev_login);
            Commands commands = new Commands(scene);
            Host.RunFrame();
            Console.WriteLine("app started against " + server_url + "; commands: wait S, type OBJECT TEXT, click OBJECT METHOD [ARG], show OBJECT, location LAT LON ALT, heading DEG, media PATH, facebook-token TOKEN, pointer X Y, quit");
            Console.WriteLine(commands.Run("show MainView"));

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                string shown = commands.Run(line);
                if (shown.Length > 0)
                {
                    Console.WriteLine(shown);
                }
            }
            return 0;
        }
    }
}
