namespace ElveMex
{
    /// <summary>
    /// The device's location services: whether they are on, and the settings page to turn them on.
    /// </summary>
    public interface ILocSettings
    {
        bool IsLocationEnabled();

        void OpenSettings();
    }
}
