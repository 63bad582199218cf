/*
 * Groups a URL, port and software version as strings; the parameterless constructor leaves all
 * three null.
 */
namespace ElveMex
{
  public class OTA
  {
    public string Ota_Url { get; set; }
    public string Ota_Port { get; set; }
    public string Ota_SW_Version { get; set; }
    public OTA()
    {

    }
    public OTA(string ota_Url, string ota_Port, string ota_SW_Version)
    {
      Ota_Url = ota_Url;
      Ota_Port = ota_Port;
      Ota_SW_Version = ota_SW_Version;
    }
  }
}
