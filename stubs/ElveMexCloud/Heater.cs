// Stand-in for the ElveMex cloud service (which can't be had): one simulated heater, as the server
// knows it (name, links, tariffs, notifications, consumption) and as it answers its MQTT commands
// (P/<serial>/CMD/GET_STATUS, SET_STATUS, GET_PRG, SET_PRG, SET_OTA) from its own state.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElveMexCloud
{
    public class Heater
    {
        public int Id { get; set; }
        public string Serial { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The account that assigned the heater; null when nobody has it.
        /// </summary>
        public string Owner { get; set; }

        /// <summary>
        /// Accounts that imported the heater with a share code.
        /// </summary>
        public List<string> SharedWith { get; } = new List<string>();

        public string Country { get; set; } = "Europe/Rome";
        public HeaterStatus Status { get; } = new HeaterStatus { WaterHeaterSts = 0x20 };

        /// <summary>
        /// The weekly program: one string of 24 two-digit temperatures per day.
        /// </summary>
        public string[] DayPrg { get; } = Enumerable.Repeat(DefaultDay(), 7).ToArray();
        public int? TimePrg { get; set; }

        public OtaRecord LastOta { get; set; }

        /// <summary>
        /// A silent heater takes its commands but never answers.
        /// </summary>
        public bool Silent { get; set; }

        /// <summary>
        /// Set when the heater is assigned: it has just joined the network and sends its STATUS
        /// once, as soon as a client subscribes to it.
        /// </summary>
        public bool Announce { get; set; }

        /// <summary>
        /// Watts; 0 when not set.
        /// </summary>
        public int Power { get; set; }

        /// <summary>
        /// Cost of one kWh, with '.' as decimal separator; "0" when not set.
        /// </summary>
        public string Rate { get; set; } = "0";

        /// <summary>
        /// Comfort temperature, °C.
        /// </summary>
        public int TComfort { get; set; } = 40;

        public List<Notification> Notifications { get; } = new List<Notification>();

        /// <summary>
        /// Heating minutes per hour, keyed by the hour's start (local time).
        /// </summary>
        public SortedDictionary<DateTime, Consumption> Consumption { get; } = new SortedDictionary<DateTime, Consumption>();

        public bool IsLinked(string email)
        {
            return string.Equals(Owner, email, StringComparison.OrdinalIgnoreCase)
                || SharedWith.Any(s => string.Equals(s, email, StringComparison.OrdinalIgnoreCase));
        }

        static string DefaultDay()
        {
            string day = "";
            for (int h = 0; h < 24; h++)
            {
                day += (h >= 6 && h < 8) || (h >= 18 && h < 22) ? "60" : "40";
            }
            return day;
        }

        /// <summary>
        /// Takes one command (the last segment of P/serial/CMD/...) and gives the messages the heater
        /// publishes in reply: topic suffix ("STATUS" or "PRG") and payload.
        /// </summary>
        public List<(string Topic, string Payload)> Handle(string command, string payload)
        {
            var replies = new List<(string Topic, string Payload)>();
            if (Silent)
            {
                return replies;
            }
            try
            {
                switch (command)
                {
                    case "GET_STATUS":
                        break;
                    case "SET_STATUS":
                        ApplyStatus(JObject.Parse(payload));
                        break;
                    case "GET_PRG":
                        replies.Add(("PRG", ProgramJson()));
                        return replies;
                    case "SET_PRG":
                        // The app awaits no answer here: it follows with SET_STATUS, which is answered.
                        ApplyProgram(JObject.Parse(payload));
                        return replies;
                    case "SET_OTA":
                        LastOta = JsonConvert.DeserializeObject<OtaRecord>(payload);
                        Status.Ota_status = 1;
                        break;
                    default:
                        return replies;
                }
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidCastException)
            {
                // A payload the heater can't read is dropped without an answer.
                return replies;
            }
            replies.Add(("STATUS", StatusJson()));
            return replies;
        }

        void ApplyStatus(JObject o)
        {
            // The app sends the numbers as strings ("17"); a number is taken too.
            int? Get(string key) => o[key] == null || o[key].Type == JTokenType.Null ? null : (int)o[key];

            int? cmd = Get("Cmd");
            int? setPoint = Get("T_SetPoint");
            int? back = Get("Time_Back_Cmd");
            int? options = Get("Options");
            if (cmd.HasValue)
            {
                Status.Cmd = cmd.Value;
            }
            if (setPoint.HasValue)
            {
                Status.T_SetPoint = Math.Clamp(setPoint.Value, Status.T_set_min, Status.T_set_max);
            }
            if (options.HasValue)
            {
                Status.Options = options.Value;
            }
            if (back.HasValue)
            {
                Status.Time_Back_Cmd = back.Value;
                Status.HolidayEndTime = back.Value > 0 && (Status.Cmd & 64) != 0 ? DateTimeOffset.UtcNow.AddMinutes(back.Value).ToUnixTimeSeconds() : 0;
            }
        }

        void ApplyProgram(JObject o)
        {
            for (int i = 0; i < 7; i++)
            {
                if (o["DayPrg_" + i]?.Type == JTokenType.String)
                {
                    DayPrg[i] = (string)o["DayPrg_" + i];
                }
            }
            if (o["Time_prg"] != null && o["Time_prg"].Type != JTokenType.Null)
            {
                TimePrg = (int)o["Time_prg"];
            }
        }

        public string ProgramJson()
        {
            var o = new JObject();
            if (TimePrg.HasValue)
            {
                o["Time_prg"] = TimePrg.Value;
            }
            for (int i = 0; i < 7; i++)
            {
                o["DayPrg_" + i] = DayPrg[i];
            }
            return o.ToString(Formatting.None);
        }

        /// <summary>
        /// The STATUS payload, with the fields that follow from the others brought up to date.
        /// </summary>
        public string StatusJson()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            bool holiday = (Status.Cmd & 64) != 0;
            if (!holiday)
            {
                Status.HolidayEndTime = 0;
                Status.Time_Back_Cmd = 0;
            }
            else if (Status.HolidayEndTime > now)
            {
                Status.Time_Back_Cmd = (int)((Status.HolidayEndTime - now) / 60);
            }
            bool heating = (Status.Cmd & 1) != 0 && !holiday && Status.T_Avg < Status.T_SetPoint && Status.NonVolatileErrors == 0;
            Status.WaterHeaterSts = (Status.WaterHeaterSts & ~0x01) | (heating ? 0x01 : 0);
            Status.V_pack_cur_Imp = ((heating ? 87 : 0) << 16) | 230;
            Status.T_dsrd = Status.T_SetPoint;
            Status.USERIF_TempDisplay = Status.T_Avg;
            Status.Country = Country;
            Status.Day_of_week = (int)LocalNow().DayOfWeek;
            return JsonConvert.SerializeObject(Status);
        }

        DateTime LocalNow()
        {
            // Four zone families travel without their "America/" prefix (see the app's BLEAdapter).
            foreach (string zone in new[] { Country, "America/" + Country })
            {
                try
                {
                    return TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, zone);
                }
                catch (Exception)
                {
                }
            }
            return DateTime.Now;
        }
    }
}
