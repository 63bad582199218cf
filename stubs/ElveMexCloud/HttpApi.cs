// Stand-in for the ElveMex cloud service (which can't be had): its HTTP API. Every URL the app's
// Settings builds is a form POST answered 200 with the JSON its caller reads, "OK", or "KO <message>"
// (the app shows the text after the first three characters); GET /pdf/<lang>/<file>-<app>.pdf gives
// a small PDF written here. Everything is answered from the in-memory state.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;

namespace ElveMexCloud
{
    public sealed partial class Cloud
    {
        static readonly string[] UserPaths = { "/login", "/change_password", "/rimuovi_account", "/assegna_termostato", "/importa_termostato" };
        static readonly string[] HeaterPaths = { "/dissocia_termostato", "/rinomina_termostato", "/notifiche", "/stats", "/set_power", "/set_rate", "/get_tcomfort", "/set_tcomfort" };

        HttpListener listener;

        void StartHttp()
        {
            ServerUrl = "http://127.0.0.1:" + HttpPort;
            listener = new HttpListener();
            listener.Prefixes.Add(ServerUrl + "/");
            listener.Start();
            HttpListener own = listener;
            Task.Run(async () =>
            {
                while (own.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await own.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    _ = Task.Run(() => Serve(context));
                }
            });
        }

        void StopHttp()
        {
            listener?.Close();
            listener = null;
        }

        void Serve(HttpListenerContext context)
        {
            int code = 200;
            string type = "text/plain; charset=utf-8";
            byte[] body;
            try
            {
                string path = context.Request.Url.AbsolutePath;
                if (context.Request.HttpMethod == "GET" && path.StartsWith("/pdf/"))
                {
                    body = Pdf(path);
                    type = "application/pdf";
                }
                else if (context.Request.HttpMethod == "POST")
                {
                    string text;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        text = reader.ReadToEnd();
                    }
                    string reply;
                    lock (Sync)
                    {
                        reply = Answer(path, HttpUtility.ParseQueryString(text));
                    }
                    body = reply == null ? null : Encoding.UTF8.GetBytes(reply);
                }
                else
                {
                    body = null;
                }
                if (body == null)
                {
                    code = 404;
                    body = Encoding.UTF8.GetBytes("Not found");
                    type = "text/plain; charset=utf-8";
                }
            }
            catch (Exception e)
            {
                code = 500;
                body = Encoding.UTF8.GetBytes(e.Message);
            }
            context.Response.StatusCode = code;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The reply to a form POST, or null for a path the server does not have.
        /// </summary>
        string Answer(string path, NameValueCollection f)
        {
            string email = (f["email"] ?? "").Trim();
            if (path == "/registra")
            {
                return Register(email, f);
            }
            if (path == "/reset_password")
            {
                return ResetPassword(email);
            }
            if (!UserPaths.Contains(path) && !HeaterPaths.Contains(path))
            {
                return null;
            }
            if (!Users.TryGetValue(email, out User user) || user.Password != f["password"])
            {
                return "KO Wrong email or password";
            }
            user.Lang = f["lang"];
            if (HeaterPaths.Contains(path))
            {
                if (!Heaters.TryGetValue(f["seriale"] ?? "", out Heater heater) || !heater.IsLinked(user.Email))
                {
                    return "KO Heater not found";
                }
                return HeaterAnswer(path, user, heater, f);
            }
            switch (path)
            {
                case "/login":
                    return JsonConvert.SerializeObject(new { Termostati = HeatersOf(user), Stato = user.MustChange ? 2 : 1 });
                case "/change_password":
                    if (string.IsNullOrWhiteSpace(f["nuova_password"]))
                    {
                        return "KO The new password is empty";
                    }
                    user.Password = f["nuova_password"];
                    user.MustChange = false;
                    return "OK";
                case "/rimuovi_account":
                    Users.Remove(user.Email);
                    foreach (Heater h in Heaters.Values)
                    {
                        Unlink(h, user.Email);
                    }
                    return "OK";
                case "/assegna_termostato":
                    return Assign(user, (f["seriale"] ?? "").Trim(), (f["nome"] ?? "").Trim(), f["country"]);
                default:
                    return Import(user, (f["qrcode"] ?? "").Trim().ToLowerInvariant());
            }
        }

        string HeaterAnswer(string path, User user, Heater heater, NameValueCollection f)
        {
            switch (path)
            {
                case "/dissocia_termostato":
                    Unlink(heater, user.Email);
                    return "OK";
                case "/rinomina_termostato":
                    string name = (f["nome"] ?? "").Trim();
                    if (name.Length == 0)
                    {
                        return "KO The name is empty";
                    }
                    heater.Name = name;
                    return "OK";
                case "/notifiche":
                    return JsonConvert.SerializeObject(heater.Notifications.OrderByDescending(n => n.Timestamp)
                        .Select(n => new { n.Id, Termostato = heater.Name, n.Errore, n.WhatToDo, n.Timestamp }));
                case "/stats":
                    return Stats(heater, f["mode"] ?? "");
                case "/set_power":
                    if (!int.TryParse(f["power"], NumberStyles.Integer, CultureInfo.InvariantCulture, out int power) || power <= 0)
                    {
                        return "KO Wrong power";
                    }
                    heater.Power = power;
                    return "OK";
                case "/set_rate":
                    if (!decimal.TryParse(f["rate"], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal rate) || rate <= 0)
                    {
                        return "KO Wrong rate";
                    }
                    heater.Rate = f["rate"];
                    return "OK";
                case "/get_tcomfort":
                    return heater.TComfort.ToString(CultureInfo.InvariantCulture);
                default:
                    if (!int.TryParse(f["tcomfort"], NumberStyles.Integer, CultureInfo.InvariantCulture, out int tcomfort))
                    {
                        return "KO Wrong comfort temperature";
                    }
                    heater.TComfort = tcomfort;
                    return "OK";
            }
        }

        string Register(string email, NameValueCollection f)
        {
            if (!email.Contains('@'))
            {
                return "KO Invalid email address";
            }
            if (string.IsNullOrWhiteSpace(f["password"]))
            {
                return "KO The password is empty";
            }
            if (f["c1"] != "True")
            {
                return "KO The terms and conditions must be accepted";
            }
            if (Users.ContainsKey(email))
            {
                return "KO The email address is already registered";
            }
            Users[email] = new User { Email = email, Password = f["password"], Consents = new[] { f["c1"] == "True", f["c2"] == "True", f["c3"] == "True" } };
            return "OK";
        }

        string ResetPassword(string email)
        {
            if (!Users.TryGetValue(email, out User user))
            {
                return "KO Unknown email address";
            }
            user.Password = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(4));
            user.MustChange = true;
            // What the real service would send by e-mail.
            Console.WriteLine($"Mail to {user.Email}: your temporary password is {user.Password}");
            return "OK";
        }

        string Assign(User user, string serial, string name, string country)
        {
            if (serial.Length == 0)
            {
                return "KO Missing serial number";
            }
            if (!Heaters.TryGetValue(serial, out Heater heater))
            {
                heater = AddHeater(serial, name, null, null);
            }
            if (heater.Owner != null && !heater.IsLinked(user.Email))
            {
                return "KO The heater belongs to another account";
            }
            heater.Owner ??= user.Email;
            heater.Name = name.Length > 0 ? name : serial;
            if (!string.IsNullOrEmpty(country))
            {
                heater.Country = country;
            }
            heater.Announce = true;
            return JsonConvert.SerializeObject(AsTermostato(heater));
        }

        /// <summary>
        /// The share code is the one ListaTermostati computes for whoever shares: the lowercase hex
        /// SHA-256 of the lowercased e-mail, the hex SHA-256 of the password and the heater's Id.
        /// </summary>
        string Import(User user, string code)
        {
            foreach (Heater heater in Heaters.Values)
            {
                foreach (string sharer in heater.SharedWith.Prepend(heater.Owner))
                {
                    if (sharer != null && Users.TryGetValue(sharer, out User from) && ShareCode(from, heater) == code)
                    {
                        if (!heater.IsLinked(user.Email))
                        {
                            heater.SharedWith.Add(user.Email);
                        }
                        return JsonConvert.SerializeObject(HeatersOf(user));
                    }
                }
            }
            return "KO Invalid code";
        }

        public static string ShareCode(User from, Heater heater)
        {
            string text = from.Email.ToLower() + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(from.Password))) + heater.Id;
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }

        static void Unlink(Heater heater, string email)
        {
            if (string.Equals(heater.Owner, email, StringComparison.OrdinalIgnoreCase))
            {
                heater.Owner = null;
            }
            heater.SharedWith.RemoveAll(s => string.Equals(s, email, StringComparison.OrdinalIgnoreCase));
        }

        object[] HeatersOf(User user)
        {
            return Heaters.Values.Where(h => h.IsLinked(user.Email)).OrderBy(h => h.Id).Select(AsTermostato).ToArray();
        }

        static object AsTermostato(Heater heater)
        {
            return new { heater.Id, Seriale = heater.Serial, Nome = heater.Name };
        }

        /// <summary>
        /// mode is "last" or "prev" followed by "day", "month" or "year": the current or the previous
        /// period, by hour ("HH:00"), by day of month ("1".."31") or by month ("1".."12").
        /// </summary>
        string Stats(Heater heater, string mode)
        {
            bool last = mode.StartsWith("last");
            if (!last && !mode.StartsWith("prev"))
            {
                return "KO Unknown mode";
            }
            DateTime today = DateTime.Now.Date;
            DateTime start;
            DateTime end;
            string reference;
            Func<DateTime, string> bucket;
            switch (mode.Substring(4))
            {
                case "day":
                    start = today.AddDays(last ? 0 : -1);
                    end = start.AddDays(1);
                    reference = start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    bucket = t => t.Hour.ToString("00", CultureInfo.InvariantCulture) + ":00";
                    break;
                case "month":
                    start = new DateTime(today.Year, today.Month, 1).AddMonths(last ? 0 : -1);
                    end = start.AddMonths(1);
                    reference = start.ToString("yyyy-MM", CultureInfo.InvariantCulture);
                    bucket = t => t.Day.ToString(CultureInfo.InvariantCulture);
                    break;
                case "year":
                    start = new DateTime(today.Year - (last ? 0 : 1), 1, 1);
                    end = start.AddYears(1);
                    reference = start.Year.ToString(CultureInfo.InvariantCulture);
                    bucket = t => t.Month.ToString(CultureInfo.InvariantCulture);
                    break;
                default:
                    return "KO Unknown mode";
            }
            var data = new Dictionary<string, Consumption>();
            for (DateTime t = start; t < end; t = t.AddHours(1))
            {
                string key = bucket(t);
                if (!data.ContainsKey(key))
                {
                    data[key] = new Consumption();
                }
                if (heater.Consumption.TryGetValue(t, out Consumption c))
                {
                    data[key].F1 += c.F1;
                    data[key].F23 += c.F23;
                }
            }
            return JsonConvert.SerializeObject(new
            {
                reference,
                power = heater.Power > 0 ? heater.Power : (int?)null,
                rate = heater.Rate,
                serial = heater.Serial,
                mode,
                data
            });
        }

        /// <summary>
        /// A one-page PDF naming the document, for /pdf/<lang>/TermsAndConditions-<app>.pdf and
        /// /pdf/<lang>/PrivacyNotice-<app>.pdf; null for any other file.
        /// </summary>
        static byte[] Pdf(string path)
        {
            string[] parts = path.Split('/');
            if (parts.Length != 4 || !parts[3].EndsWith(".pdf"))
            {
                return null;
            }
            string file = parts[3].Substring(0, parts[3].Length - 4);
            int dash = file.IndexOf('-');
            string document = dash < 0 ? file : file.Substring(0, dash);
            string title = document == "TermsAndConditions" ? "Terms and conditions" : document == "PrivacyNotice" ? "Privacy notice" : null;
            if (title == null)
            {
                return null;
            }
            string app = dash < 0 ? "" : file.Substring(dash + 1);
            string line2 = $"{app} ({parts[2]}) - ElveMexCloud stand-in";
            string Escape(string s) => new string(s.Where(ch => ch >= ' ' && ch < 127).ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            string content = $"BT /F1 20 Tf 60 770 Td ({Escape(title)}) Tj 0 -30 Td /F1 12 Tf ({Escape(line2)}) Tj ET";
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                $"<< /Length {content.Length} >>\nstream\n{content}\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (int offset in offsets)
            {
                pdf.Append($"{offset:D10} 00000 n \n");
            }
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
