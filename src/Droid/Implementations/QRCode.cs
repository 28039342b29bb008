// Stand-in for the app's missing Android IQRCode implementation.
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using CaldaRio.App.Utils;
using ZXing;
using ZXing.Common;

[assembly: Xamarin.Forms.Dependency(typeof(CaldaRio.App.Droid.Implementations.QRCode))]
namespace CaldaRio.App.Droid.Implementations
{
    /// <summary>
    /// Android implementation of IQRCode: renders the text as a 240x240 QR code PNG.
    /// </summary>
    public class QRCode : IQRCode
    {
        public Task<byte[]> Generate(string text)
        {
            var writer = new ZXing.Mobile.BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new EncodingOptions { Width = 240, Height = 240 }
            };

            using (var bitmap = writer.Write(text))
            using (var stream = new MemoryStream())
            {
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                return Task.FromResult(stream.ToArray());
            }
        }
    }
}
