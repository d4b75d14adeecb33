// Stands in for the phone the app runs on: its launcher starts the app and the main thread keeps
// it running; the stand-in screen prints what the phone would show, and each line on the standard
// input is one action of its user (UserInput).
// Options: --calibrators N (calibrators in reach, default 1), --sdk N (Android API level),
// --gps-off (location services off), --data DIR (the phone's data folder; default a fresh temp
// folder).
using System;
using AndroidHost;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new HostOptions();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--calibrators":
                        options.Calibrators = int.Parse(args[++i]);
                        break;
                    case "--sdk":
                        options.Sdk = int.Parse(args[++i]);
                        break;
                    case "--gps-off":
                        options.GpsOff = true;
                        break;
                    case "--data":
                        options.DataDirectory = args[++i];
                        break;
                    default:
                        Console.Error.WriteLine("usage: Host [--calibrators N] [--sdk N] [--gps-off] [--data DIR]");
                        return 2;
                }
            }

            HostSession session = HostSession.Start(options);
            UserInput.Start(session, Console.In);
            MainThread.Run();
            return 0;
        }
    }
}
