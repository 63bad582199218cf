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

        /// <summary>
        /// The upper 16 bits are the heating element's current; above 0 the heater is heating.
        /// </summary>
        public int V_pack_cur_Imp { get; set; }

        /// <summary>
        /// End of the holiday, as a Unix timestamp in seconds; 0 when none is set.
        /// </summary>
        public long HolidayEndTime { get; set; }

        /// <summary>
        /// Bits of Cmd: 1 is power, 4 boost, 16 program, 64 holiday.
        /// </summary>
        public enum CmdMask
        {
            WHCmdOnMask = 0x01,
            WHCmdBoostMask = 0x04,
            WHCmdProgBypass = 0x10,
            WHCmdHolidayMask = 0x40
        }

        /// <summary>
        /// Bits of WaterHeaterSts beside those of WaterHeaterSts: Wi-Fi configured is WIFI_ACTIVE.
        /// </summary>
        public enum StsMask
        {
            WHStsWifiConfiguredMask = ElveMex.WaterHeaterSts.WIFI_ACTIVE,
            WHStsFatalErrorMask = 0x40
        }
    }
}
