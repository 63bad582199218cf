// Stand-in for the ZXing.Net.Mobile.Forms package: ZXingBarcodeImageView. BarcodeValue is encoded
// as a QR code with ZXing.Net for real; the image is kept in Bitmap (black modules on white).
using SkiaSharp;
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : View
    {
        public static readonly BindableProperty BarcodeValueProperty =
            BindableProperty.Create(nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView), null, propertyChanged: OnBarcodeChanged);

        public static readonly BindableProperty BarcodeOptionsProperty =
            BindableProperty.Create(nameof(BarcodeOptions), typeof(EncodingOptions), typeof(ZXingBarcodeImageView), null, propertyChanged: OnBarcodeChanged);

        public string BarcodeValue
        {
            get => (string)GetValue(BarcodeValueProperty);
            set => SetValue(BarcodeValueProperty, value);
        }

        public EncodingOptions BarcodeOptions
        {
            get => (EncodingOptions)GetValue(BarcodeOptionsProperty);
            set => SetValue(BarcodeOptionsProperty, value);
        }

        /// <summary>
        /// The encoded barcode, or null while BarcodeValue is empty.
        /// </summary>
        public SKBitmap Bitmap { get; private set; }

        static void OnBarcodeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (ZXingBarcodeImageView)bindable;
            view.Bitmap?.Dispose();
            view.Bitmap = null;
            if (string.IsNullOrEmpty(view.BarcodeValue))
            {
                return;
            }

            // The format is always QR_CODE here, while ZXing.Net.Mobile.Forms has a BarcodeFormat
            // property that chooses it.
            var writer = new BarcodeWriterGeneric { Format = BarcodeFormat.QR_CODE, Options = view.BarcodeOptions ?? new EncodingOptions() };
            var matrix = writer.Encode(view.BarcodeValue);
            var bitmap = new SKBitmap(matrix.Width, matrix.Height);
            for (int y = 0; y < matrix.Height; y++)
            {
                for (int x = 0; x < matrix.Width; x++)
                {
                    bitmap.SetPixel(x, y, matrix[x, y] ? SKColors.Black : SKColors.White);
                }
            }
            view.Bitmap = bitmap;
        }
    }
}
