/*
 * Supplies the same fixed background and foreground colors for every coordinate asked for.
 */
using Xamarin.Forms;

namespace ElveMex.Components.Custom
{
    class ElvemexColor : IQRColor
    {
        public Color Background(int x, int y)
        {
            return Color.FromHex("F2F5FA");
        }

        public Color Foreground(int x, int y)
        {
            return Color.FromHex("E63232");
        }
    }
}
