/*
 * Four single-bit masks covering bits 0 to 3, combined with OR and tested with AND.
 */
namespace ElveMex
{
    public class ErroriNotifiche
    {
        public const int NOTIFY_NTC = (1 << 0);
        public const int NOTIFY_LOW_HEATING_RATE = (1 << 1);
        public const int NOTIFY_OVERHEATING= (1 << 2);
        public const int NOTIFY_DRY_HEATING = (1 << 3);
    }
}
