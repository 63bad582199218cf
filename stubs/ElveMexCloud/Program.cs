// Stand-in for the ElveMex cloud service (which can't be had), as a program: starts the cloud on
// free loopback ports with the seed given as arguments (see Cloud.cs; none means the demo seed),
// prints its addresses, writes the app's settings for it to a JSON file (cloud-settings.json in the
// current folder, or the path after --settings-out) and runs until Ctrl+C, SIGTERM or the end of
// standard input, taking its CA out of the trusted roots on the way out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Newtonsoft.Json;

namespace ElveMexCloud
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string settingsOut = "cloud-settings.json";
            var seed = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--settings-out" && i + 1 < args.Length)
                {
                    settingsOut = args[++i];
                }
                else
                {
                    seed.Add(args[i]);
                }
            }

            Cloud made;
            try
            {
                made = new Cloud(seed.ToArray());
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
            {
                Console.Error.WriteLine("Bad seed: " + e.Message + " (the seed syntax is in Cloud.cs)");
                return 2;
            }
            using (Cloud cloud = made)
            {
                cloud.Start();
                File.WriteAllText(settingsOut, JsonConvert.SerializeObject(cloud.AppSettings(), Formatting.Indented));

                Console.WriteLine("ElveMexCloud stand-in");
                Console.WriteLine("  HTTP  " + cloud.ServerUrl);
                Console.WriteLine("  MQTT  127.0.0.1:" + cloud.MqttPort + " (TLS 1.2, client certificate)");
                Console.WriteLine("  settings for the app: " + Path.GetFullPath(settingsOut));
                foreach (User user in cloud.Users.Values)
                {
                    Console.WriteLine($"  user {user.Email} / {user.Password}{(user.MustChange ? " (must change)" : "")}");
                }
                foreach (Heater heater in cloud.Heaters.Values)
                {
                    Console.WriteLine($"  heater {heater.Serial} \"{heater.Name}\" of {heater.Owner ?? "nobody"}{(heater.Silent ? " (silent)" : "")}");
                }
                Console.WriteLine("Ctrl+C or end of input stops it.");

                var done = new ManualResetEventSlim();
                using (PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; done.Set(); }))
                using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.Set(); }))
                {
                    new Thread(() =>
                    {
                        while (Console.In.ReadLine() != null)
                        {
                        }
                        done.Set();
                    }) { IsBackground = true }.Start();
                    done.Wait();
                }
            }
            return 0;
        }
    }
}
