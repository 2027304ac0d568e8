// Stand-in for the camera and its barcode reader (assembly BarcodeScanner.XF). No camera exists
// here: the phone hands the text that the camera sees to CameraView.Detect.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GoogleVisionBarCodeScanner
{
    public class CameraView : View
    {
        public bool DefaultTorchOn { get; set; }
        public bool VibrationOnDetected { get; set; }
        public bool AutoStartScanning { get; set; }
        public int RequestedFPS { get; set; }
        public int ScanInterval { get; set; }

        public event EventHandler<OnDetectedEventArg> OnDetected;

        /// <summary>The camera sees one barcode holding this text.</summary>
        public void Detect(string text)
        {
            var result = new BarcodeResult { DisplayValue = text };
            OnDetected?.Invoke(this, new OnDetectedEventArg { BarcodeResults = new List<BarcodeResult> { result } });
        }
    }

    public class OnDetectedEventArg : EventArgs
    {
        public List<BarcodeResult> BarcodeResults { get; set; }
    }

    public class BarcodeResult
    {
        public string DisplayValue { get; set; }
    }

    public static class Methods
    {
        static bool torchOn;

        /// <summary>The camera permission: refused when PHONE_PERMISSIONS=denied.</summary>
        public static Task<bool> AskForRequiredPermission() =>
            Task.FromResult(Environment.GetEnvironmentVariable("PHONE_PERMISSIONS") != "denied");

        public static void ToggleFlashlight()
        {
            torchOn = !torchOn;
            Console.WriteLine("Torch: " + (torchOn ? "on" : "off"));
        }
    }
}
