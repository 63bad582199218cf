// Stand-in for the ElveMex cloud service (which can't be had): a plain server that answers from its
// own in-memory state. Cloud holds that state, seeds it from the command line and starts or stops
// the HTTP API (HttpApi.cs) and the MQTT broker with the simulated heaters (Broker.cs).
//
// Seed arguments, one per item (no arguments at all means "demo"):
//   demo                                      the built-in demo seed (see SeedDemo)
//   user=<email>:<password>[:mustchange]      an account; mustchange makes login answer Stato 2
//   heater=<serial>:<name>:[<email>][:<zone>] a heater, owned by <email> (empty: nobody's yet)
//   share=<serial>:<email>                    the heater is shared with <email> too
//   notifica=<serial>:<error>[:<what to do>]  a notification ("\n" in the text is kept as is)
//   power=<serial>:<watts>   rate=<serial>:<cost per kWh>   tcomfort=<serial>:<°C>
//   consumo=<serial>:<yyyy-MM-ddTHH>:<f1>:<f23>  heating minutes in that hour
//   status=<serial>:<field>:<value>           any HeaterStatus field, e.g. status=SN1:VolatileErrors:1
//   silent=<serial>                           the heater never answers its commands
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace ElveMexCloud
{
    public sealed partial class Cloud : IDisposable
    {
        /// <summary>
        /// Accounts by e-mail (case ignored).
        /// </summary>
        public Dictionary<string, User> Users { get; } = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Heaters by serial; each one known here answers on MQTT.
        /// </summary>
        public Dictionary<string, Heater> Heaters { get; } = new Dictionary<string, Heater>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Held while the state is read or changed; hold it too when changing it from outside while
        /// the cloud runs.
        /// </summary>
        public object Sync { get; } = new object();

        public int HttpPort { get; private set; }
        public int MqttPort { get; private set; }

        /// <summary>
        /// "http://127.0.0.1:port", the app's Settings.ServerUrl.
        /// </summary>
        public string ServerUrl { get; private set; }

        int nextHeaterId = 1;
        int nextNotificationId = 1;
        bool started;

        public Cloud(params string[] seed)
        {
            foreach (string item in seed == null || seed.Length == 0 ? new[] { "demo" } : seed)
            {
                Seed(item);
            }
        }

        /// <summary>
        /// Starts the HTTP API and the MQTT broker on 127.0.0.1; a port of 0 takes a free one.
        /// </summary>
        public void Start(int httpPort = 0, int mqttPort = 0)
        {
            HttpPort = httpPort != 0 ? httpPort : FreePort();
            MqttPort = mqttPort != 0 ? mqttPort : FreePort();
            started = true;
            StartBroker();
            // A port that was free a moment ago can be taken before the listener binds it; a
            // port picked here is then replaced by another free one.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    StartHttp();
                    break;
                }
                catch (System.Net.HttpListenerException) when (httpPort == 0 && attempt < 5)
                {
                    HttpPort = FreePort();
                }
            }
        }

        /// <summary>
        /// Stops both servers and takes the CA out of the user's trusted roots.
        /// </summary>
        public void Stop()
        {
            if (!started)
            {
                return;
            }
            started = false;
            StopHttp();
            StopBroker();
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// The app's settings that point it at this cloud, by the names of its Settings.
        /// </summary>
        public Dictionary<string, object> AppSettings()
        {
            return new Dictionary<string, object>
            {
                { "ServerUrl", ServerUrl },
                { "AWSHost", IPAddress.Loopback.ToString() },
                { "AWSPort", MqttPort },
                { "ClientCertificate", ClientCertificatePfxBase64 },
                { "ClientCertificatePassword", ClientCertificatePassword }
            };
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public Heater AddHeater(string serial, string name, string owner, string country)
        {
            var heater = new Heater { Id = nextHeaterId++, Serial = serial, Name = name, Owner = owner };
            if (!string.IsNullOrEmpty(country))
            {
                heater.Country = country;
            }
            Heaters[serial] = heater;
            return heater;
        }

        public Notification AddNotification(Heater heater, string error, string whatToDo, DateTimeOffset time)
        {
            var notification = new Notification
            {
                Id = (nextNotificationId++).ToString(CultureInfo.InvariantCulture),
                Errore = error,
                WhatToDo = whatToDo,
                Timestamp = time.ToUnixTimeSeconds()
            };
            heater.Notifications.Add(notification);
            return notification;
        }

        void Seed(string item)
        {
            int eq = item.IndexOf('=');
            string key = eq < 0 ? item : item.Substring(0, eq);
            string[] p = eq < 0 ? new string[0] : item.Substring(eq + 1).Split(':');
            string Arg(int i) => i < p.Length && p[i] != "" ? p[i] : null;
            Heater heater = key != "user" && key != "heater" && p.Length > 0 && Heaters.ContainsKey(p[0]) ? Heaters[p[0]] : null;
            if (key != "demo" && key != "user" && key != "heater" && heater == null)
            {
                throw new ArgumentException("Unknown seed or heater: " + item);
            }
            switch (key)
            {
                case "demo":
                    SeedDemo();
                    break;
                case "user":
                    Users[p[0]] = new User { Email = p[0], Password = p[1], MustChange = Arg(2) == "mustchange" };
                    break;
                case "heater":
                    AddHeater(p[0], p[1], Arg(2), Arg(3));
                    break;
                case "share":
                    heater.SharedWith.Add(p[1]);
                    break;
                case "notifica":
                    AddNotification(heater, p[1], p.Length > 2 ? string.Join(":", p.Skip(2)) : null, DateTimeOffset.UtcNow.AddHours(-heater.Notifications.Count));
                    break;
                case "power":
                    heater.Power = int.Parse(p[1], CultureInfo.InvariantCulture);
                    break;
                case "rate":
                    heater.Rate = p[1];
                    break;
                case "tcomfort":
                    heater.TComfort = int.Parse(p[1], CultureInfo.InvariantCulture);
                    break;
                case "consumo":
                    DateTime hour = DateTime.ParseExact(p[1], "yyyy-MM-dd'T'HH", CultureInfo.InvariantCulture);
                    heater.Consumption[hour] = new Consumption { F1 = int.Parse(p[2], CultureInfo.InvariantCulture), F23 = int.Parse(p[3], CultureInfo.InvariantCulture) };
                    break;
                case "status":
                    var property = typeof(HeaterStatus).GetProperty(p[1]) ?? throw new ArgumentException("Unknown status field in seed: " + item);
                    property.SetValue(heater.Status, Convert.ChangeType(p[2], property.PropertyType, CultureInfo.InvariantCulture));
                    break;
                case "silent":
                    heater.Silent = true;
                    break;
                default:
                    throw new ArgumentException("Unknown seed: " + item);
            }
        }

        /// <summary>
        /// demo@elvemex.example (password demo1234) with heaters SN1 "Bagno" and SN2 "Cucina", two
        /// notifications on SN1, power and rate set on SN1 only, and 400 days of consumption on both;
        /// empty@elvemex.example (empty1234) with no heater; change@elvemex.example (change1234), who
        /// must change the password.
        /// </summary>
        void SeedDemo()
        {
            foreach (string item in new[]
            {
                "user=demo@elvemex.example:demo1234",
                "user=empty@elvemex.example:empty1234",
                "user=change@elvemex.example:change1234:mustchange",
                "heater=SN1:Bagno:demo@elvemex.example:Europe/Rome",
                "heater=SN2:Cucina:demo@elvemex.example:Europe/Rome",
                "notifica=SN1:E05 - Low heating rate:Check that the heater is full of water.\\nIf the error comes back, call the service.",
                "notifica=SN1:E01 - Probe 1 short circuit:Call the service.",
                "power=SN1:1500",
                "rate=SN1:0.25"
            })
            {
                Seed(item);
            }

            var random = new Random(7);
            DateTime now = DateTime.Now;
            DateTime end = now.Date.AddHours(now.Hour);
            foreach (string serial in new[] { "SN1", "SN2" })
            {
                for (DateTime t = end.Date.AddDays(-400); t <= end; t = t.AddHours(1))
                {
                    bool usual = (t.Hour >= 6 && t.Hour < 8) || (t.Hour >= 18 && t.Hour < 22);
                    int minutes = usual || random.Next(8) == 0 ? random.Next(5, 45) : 0;
                    bool peak = t.DayOfWeek != DayOfWeek.Saturday && t.DayOfWeek != DayOfWeek.Sunday && t.Hour >= 8 && t.Hour < 19;
                    if (minutes > 0)
                    {
                        Heaters[serial].Consumption[t] = peak ? new Consumption { F1 = minutes } : new Consumption { F23 = minutes };
                    }
                }
            }
        }
    }
}
