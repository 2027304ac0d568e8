/*
 * Scanner page shown modally: when the camera reports barcodes, it takes the first one's text,
 * extracts a serial from it and stores that in App.ScannedSerial before closing itself. The light
 * button toggles the flashlight, and the close button dismisses the page without changing the
 * stored serial.
 */
using GoogleVisionBarCodeScanner;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace cctvsupertool.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaseScan : ContentPage
    {
        public BaseScan()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only the first detected barcode is read. Its parsed serial goes to App.ScannedSerial and
        /// the scanner page closes.
        /// </summary>
        void CameraView_OnDetected(object sender, OnDetectedEventArg e)
        {
            var result = e.BarcodeResults[0].DisplayValue;

            // Parsing and the modal pop are run on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Text containing SN is read as comma-separated key:value pairs, so
                    // "SN:ABC123,MAC:01" gives "ABC123", the value of the first pair.
                    if (result.Contains("SN"))
                    {
                        App.ScannedSerial = result.Split(',')[0].Split(':')[1];
                        await Navigation.PopModalAsync();
                    }
                    else
                    {
                        // Otherwise the second non-empty line is taken, so "Model\r\nXYZ" gives
                        // "XYZ".
                        var data = result.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        App.ScannedSerial = data[1];
                        await Navigation.PopModalAsync();
                    }
                    
                }
                catch
                {
                    // Any parse failure, such as a single line or a first pair without a colon,
                    // falls back to the whole raw text.
                    App.ScannedSerial = result;
                    await Navigation.PopModalAsync();
                }
            });
        }

        private void btnLight_Clicked(object sender, EventArgs e)
        {
            Methods.ToggleFlashlight();
        }

        private async void btnClose_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
