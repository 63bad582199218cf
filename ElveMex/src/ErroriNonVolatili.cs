/*
 * Single-bit int masks that can be combined with OR into one value and tested with AND.
 */
namespace ElveMex
{
    public class ErroriNonVolatili
    {
        public const int ERROR_OVERHEATING = (1 << 0);
        public const int ERROR_TAMBIENT = (1 << 1);
        /// <summary>
        /// Bit 2 has no constant here, so this mask is 8.
        /// </summary>
        public const int DRY_HEATING = (1 << 3);
        public const int NTC1_OVERHEATING = (1 << 4);
        public const int NTC2_OVERHEATING = (1 << 5);
        public const int ERROR_BAD_DATA_FLASH = (1 << 6);

    }
}
