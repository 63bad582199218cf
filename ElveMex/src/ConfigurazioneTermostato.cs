/*
 * Holds a thermostat's Wi-Fi SSID, password, label and country as settable strings.
 */
namespace ElveMex
{
    public class ConfigurazioneTermostato
    {
        public ConfigurazioneTermostato()
        {
        }

        public string SSID{get;set;}
        public string Pwd{ get;set;}
        public string Etichetta { get; set; }
        public string Paese { get; set; }

    }
}
