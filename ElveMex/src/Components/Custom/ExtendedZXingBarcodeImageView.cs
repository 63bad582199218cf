using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace ElveMex.Components.Custom
{
    /// <summary>
    /// Adds a one-way bindable QRColor slot, null by default, to the ZXing barcode view; the class
    /// only stores the value and draws nothing itself.
    /// </summary>
    public class ExtendedZXingBarcodeImageView : ZXingBarcodeImageView
    {
        public IQRColor QRColor
        {
            get => (IQRColor)GetValue(QRColorProperty);
            set { SetValue(QRColorProperty, value); }
        }

        public static readonly BindableProperty QRColorProperty =
                BindableProperty.Create("QRColor", typeof(IQRColor), typeof(ExtendedZXingBarcodeImageView), null, BindingMode.OneWay);
    }
}
