namespace ElveMex
{
    /// <summary>
    /// Temperature units, as the index of the unit's option in the settings page.
    /// </summary>
    public static class MeasureUnit
    {
        public const int Celsius = 0;
        public const int Fahrenheit = 1;
    }
}
