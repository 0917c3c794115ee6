// Stand-in for ZXing.Net.Mobile and its Forms part (not served here): the camera view the scan
// pages show. The phone hands it each camera frame; ZXing.Net decodes it.
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; }

        public bool AutoRotate { get; set; }

        public bool UseNativeScanning { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public event Action<Result> OnScanResult;

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        public bool IsScanning { get; set; }

        public bool IsAnalyzing { get; set; } = true;

        public bool IsTorchOn { get; set; }

        /// <summary>
        /// One camera frame, as 32-bit BGRA pixels. A code found in it is reported only while the
        /// camera is scanning and the view is analyzing.
        /// </summary>
        public void ProcessFrame(byte[] pixels, int width, int height)
        {
            if (!IsScanning || !IsAnalyzing)
                return;
            var reader = new BarcodeReaderGeneric { AutoRotate = Options.AutoRotate };
            reader.Options.PossibleFormats = Options.PossibleFormats;
            var result = reader.Decode(new RGBLuminanceSource(pixels, width, height, RGBLuminanceSource.BitmapFormat.BGRA32));
            if (result != null)
                OnScanResult?.Invoke(result);
        }
    }
}
