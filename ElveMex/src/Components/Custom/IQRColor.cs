using Xamarin.Forms;

namespace ElveMex.Components.Custom
{
    /// <summary>
    /// Colours of a QR code's modules.
    /// </summary>
    public interface IQRColor
    {
        Color Background(int x, int y);

        Color Foreground(int x, int y);
    }
}
