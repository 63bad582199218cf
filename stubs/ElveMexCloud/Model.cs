// Stand-in for the ElveMex cloud service (which can't be had): the state it keeps in memory.
// Users, heaters with their links (owner and shares), notifications, tariffs, comfort temperature
// and hourly consumption. Names on the wire (JSON keys) follow the app's model classes.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElveMexCloud
{
    public class User
    {
        public string Email { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// The next login answers Stato 2, which sends the app to the change-password page.
        /// </summary>
        public bool MustChange { get; set; }

        /// <summary>
        /// The consent boxes ticked at sign-up (c1, c2, c3).
        /// </summary>
        public bool[] Consents { get; set; } = new bool[3];

        /// <summary>
        /// The language of the user's last request (its lang field).
        /// </summary>
        public string Lang { get; set; }
    }

    public class Notification
    {
        public string Id { get; set; }
        public string Errore { get; set; }
        public string WhatToDo { get; set; }

        /// <summary>
        /// Unix seconds.
        /// </summary>
        public long Timestamp { get; set; }
    }

    /// <summary>
    /// Minutes of heating in one hour, in the F1 band and in the F2/F3 bands.
    /// </summary>
    public class Consumption
    {
        [JsonProperty("f1")]
        public int F1 { get; set; }

        [JsonProperty("f23")]
        public int F23 { get; set; }
    }

    /// <summary>
    /// The last firmware update a heater was told to run (SET_OTA payload).
    /// </summary>
    public class OtaRecord
    {
        public string Ota_Url { get; set; }
        public string Ota_Port { get; set; }
        public string Ota_SW_Version { get; set; }
    }

    /// <summary>
    /// The heater's STATUS message: the keys of the app's Status class and the ones its code reads.
    /// </summary>
    public class HeaterStatus
    {
        public int VolatileErrors { get; set; }
        public int NonVolatileErrors { get; set; }
        public int T_SetPoint { get; set; } = 55;
        public int Cmd { get; set; } = 9;
        public int WaterHeaterSts { get; set; }
        public int T_dsrd { get; set; }
        public int T_Avg { get; set; } = 42;
        public int TimeRemaining { get; set; }
        public int USERIF_TempDisplay { get; set; }
        public int T_set_min { get; set; } = 15;
        public int T_set_max { get; set; } = 70;
        public int T_set_off { get; set; } = 10;
        public int Options { get; set; }
        public string Tmec_SW_Version { get; set; } = "1.4.2";
        public string Wifi_SW_Version { get; set; } = "2.1.0";
        public int Ota_status { get; set; }
        public int Time_Back_Cmd { get; set; }
        public int Day_of_week { get; set; }
        public int Time_eco { get; set; }
        public int Time_prog { get; set; }
        public string Country { get; set; }

        /// <summary>
        /// Supply voltage in the low 16 bits, heating current (dA) in the high 16 bits.
        /// </summary>
        public int V_pack_cur_Imp { get; set; }

        /// <summary>
        /// End of the holiday, Unix seconds; 0 when not on holiday.
        /// </summary>
        public long HolidayEndTime { get; set; }
    }
}
