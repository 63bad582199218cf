/*
 * Holds a command payload of four optional integers, which Newtonsoft.Json writes in the fixed
 * order given by the Order values.
 */
namespace ElveMex
{
    using Newtonsoft.Json;

    public class CmdSettings
    {
        /// <summary>
        /// Order sets each property's place in the JSON, so T_SetPoint comes first and Options
        /// last.
        /// </summary>
        [JsonProperty(Order = 1)]
        public int? T_SetPoint { get; set; }
        [JsonProperty(Order = 2)]
        public int? Cmd { get; set; }
        [JsonProperty(Order = 3)]
        public int? Time_Back_Cmd { get; set; }
        [JsonProperty(Order = 4)]
        public int? Options { get; set; }


        /// <summary>
        /// Sets only Cmd, so the other three properties stay null.
        /// </summary>
        public CmdSettings(int Cmd)
        {
            this.Cmd = Cmd;
          
        }
        public CmdSettings()
        {
          
        }
        public CmdSettings(int Cmd, int T_SetPoint, int Time_Back_cmd, int Options)
        {
            this.Cmd = Cmd;
            this.T_SetPoint = T_SetPoint;
            this.Time_Back_Cmd = Time_Back_cmd;
            this.Options = Options;
        }
    }
}
