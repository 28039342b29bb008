// Stand-in for ZXing.Net.Mobile: a scanner page whose "camera" is the host calling Scan(text).
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool AutoRotate { get; set; }
        public bool UseFrontCameraIfAvailable { get; set; }
        public bool TryHarder { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        public ZXingScannerPage(MobileBarcodeScanningOptions options = null)
        {
            IsScanning = true;
        }

        public bool IsScanning { get; set; }

        public event ScanResultDelegate OnScanResult;

        /// <summary>Host hook: reads text as a QR code.</summary>
        public void Scan(string text) => OnScanResult?.Invoke(new Result(text, null, null, BarcodeFormat.QR_CODE));
    }
}
