/*
 * Bit-flag constants, each a distinct power of two, so they combine with OR and test with AND.
 */
namespace ElveMex
{
	public class WaterHeaterSts
	{
		public const int HEATING_IN_PROGRESS = 0x01;
		public const int ANTI_FREEZE_ACTIVE = 0x02;
		public const int TAPPING_OVER = 0x04;
		public const int ANTI_BACTERIAL_RUNNING = 0x08;
		public const int HEATING_FOR_ANTIBACTERIAL_OVER = 0x10;
		/// <summary>
		/// Example: HEATING_IN_PROGRESS | WIFI_ACTIVE gives 0x21.
		/// </summary>
		public const int WIFI_ACTIVE = 0x20;
	}
}
