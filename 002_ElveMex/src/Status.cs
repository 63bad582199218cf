using System;
using Xamarin.Forms;

using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions;

using Acr.UserDialogs;


using Guid = System.Guid;
using System.Net.Http;

using Newtonsoft.Json;

using ElveMex;

namespace ElveMex
{
    public class Status
    {

        /// <summary>
        /// Int fields stay 0 when their key is absent, and a JSON null in one makes deserialization
        /// throw.
        /// </summary>
        public int VolatileErrors { get; set; }

        public int NonVolatileErrors { get; set; }

        public int T_SetPoint { get; set; }

        public int Cmd { get; set; }

        public int WaterHeaterSts { get; set; }

        public int T_dsrd { get; set; }

        public int T_Avg { get; set; }

        public int TimeRemaining { get; set; }

        /// <summary>
        /// The attribute fixes the JSON key, so renaming this property keeps the mapping.
        /// </summary>
        [JsonProperty(PropertyName = "USERIF_TempDisplay")]
        public int USERIF_TempDisplay { get; set; }

        public int T_set_min { get; set; }
        public int T_set_max { get; set; }
        public int T_set_off { get; set; }
        public int Options { get; set; }
        /// <summary>
        /// Strings stay null when their key is absent.
        /// </summary>
        public string Tmec_SW_Version { get; set; }
        public string Wifi_SW_Version { get; set; }
        public int Ota_status { get; set; }
        public int Time_Back_Cmd { get; set; }

        public int Day_of_week { get; set; }
        public int Time_eco { get; set; }

        public int Time_prog { get; set; }
        public string Country { get; set; }
    }
}
