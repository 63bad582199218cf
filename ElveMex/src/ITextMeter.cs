namespace ElveMex
{
    /// <summary>
    /// Measures text on the platform: the height that text takes when wrapped to the given width.
    /// </summary>
    public interface ITextMeter
    {
        double MeasureTextSize(string text, double width, double fontSize, string fontName);
    }
}
