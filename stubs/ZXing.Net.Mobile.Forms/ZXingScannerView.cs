// Stand-in for the ZXing.Net.Mobile.Forms package: ZXingScannerView. The camera is plain: the host
// feeds it an image (Feed), which ZXing.Net decodes for real; a code found while scanning and
// analyzing raises OnScanResult.
using SkiaSharp;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }

        public bool IsAnalyzing { get; set; } = true;

        public bool IsTorchOn { get; set; }

        /// <summary>
        /// Shows the camera the image at imagePath; returns the code read, or null when none is found.
        /// </summary>
        public Result Feed(string imagePath)
        {
            using (var bitmap = SKBitmap.Decode(imagePath))
            {
                return Feed(bitmap);
            }
        }

        public Result Feed(SKBitmap bitmap)
        {
            using (var bgra = bitmap.Copy(SKColorType.Bgra8888))
            {
                var result = new BarcodeReaderGeneric().Decode(bgra.Bytes, bgra.Width, bgra.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
                if (result != null && IsScanning && IsAnalyzing)
                {
                    OnScanResult?.Invoke(result);
                }
                return result;
            }
        }
    }
}
