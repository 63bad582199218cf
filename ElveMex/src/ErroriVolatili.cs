/*
 * Seven single-bit masks covering bits 0 to 6, so several flags can be combined by OR into one
 * int.
 */
namespace ElveMex
{
    public class ErroriVolatili
    {
        public const int NTC1_CC = (1 << 0);
        public const int NTC1_CA = (1 << 1);
        public const int NTC2_CC = (1 << 2);
        public const int NTC2_CA = (1 << 3);
        public const int DELTA_SONDE = (1 << 4);
        public const int ERROR_MISSING_COMM = (1 << 5);
        /// <summary>
        /// This is the highest bit used here, with value 64.
        /// </summary>
        public const int LOW_HEATING_RATE = (1 << 6);
    }
}
