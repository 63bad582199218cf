/*
 * Holds a login reply: returned thermostat list and integer status.
 */
namespace ElveMex
{
  public class LoginResponse
  {
    public Termostato[] Termostati { get; set; }
    public int Stato { get; set; }
  }


}
