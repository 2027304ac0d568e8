/*
 * Code behind a warranty lookup page. A serial number is either typed or filled in from a modal
 * scan page through the shared App.ScannedSerial value. Checking sends that serial to a web
 * service and reads its JSON reply into the detail labels, then shows the info grid. Tapping the
 * returned serial copies it to the clipboard.
 */
using System;
using GoogleVisionBarCodeScanner;
using System.IO;
using Xamarin.Essentials;
using System.Net;
using Newtonsoft.Json;
using System.Threading.Tasks;
using cctvsupertool.Core;

namespace cctvsupertool.Pages
{
    public partial class WarrantyCheck
    {
        /// <summary>
        /// Shape of the service's JSON reply; Json.NET matches these property names to the JSON
        /// keys without regard to case by default.
        /// </summary>
        private class WarrantyInfo
        {
            public string Brand { get; set; }
            public string SN { get; set; }
            public string Product { get; set; }
            public string DOS { get; set; }
            public string ED { get; set; }
        }

        public WarrantyCheck()
        {
            InitializeComponent();
        }

        private async void btnScan_Clicked(object sender, EventArgs e)
        {
            if (await Methods.AskForRequiredPermission())
            {
                BaseScan scanPage = new BaseScan();

                // Runs when the scan page closes: it takes the serial the scan page left in
                // App.ScannedSerial, then empties that shared value for the next scan.
                scanPage.Disappearing += delegate
                {
                    txtSN.Text = App.ScannedSerial;
                    App.ScannedSerial = "";
                };
                await Navigation.PushModalAsync(scanPage);
            }
            else
            {
                await DisplayAlert("Error", "Can't use Camera", "OK");
            }
        }

        private async void btnCheck_Clicked(object sender, EventArgs e)
        {
            // Stays disabled for the whole lookup so a second tap can't start a parallel request;
            // both branches end by re-enabling it below.
            btnCheck.IsEnabled = false;
            if (!string.IsNullOrWhiteSpace(txtSN.Text))
            {
                btnCheck.Text = "Loading...";
                btnCheck.IsEnabled = false;
                btnScan.IsEnabled = false;
                gInfo.IsVisible = false;
                var warrantyinfo = "";
                try
                {
                    var request = WebRequest.Create("http://warranty.example/api/auto/" + Uri.EscapeDataString(txtSN.Text));
                    // GetResponse blocks, so it runs on a worker thread; the continuation after
                    // the await sets the labels.
                    await Task.Run(() =>
                    {
                        using (var response = request.GetResponse())
                        using (var sr = new StreamReader(response.GetResponseStream()))
                        {
                            warrantyinfo = sr.ReadToEnd();
                            sr.Close();
                        }
                    });
                    // An empty reply body leaves the grid hidden and shows no message.
                    if (!string.IsNullOrWhiteSpace(warrantyinfo))
                    {
                        var item = JsonConvert.DeserializeObject<WarrantyInfo>(warrantyinfo);
                        txtBrand.Text = item.Brand;
                        txtSN2.Text = item.SN;
                        txtProduct.Text = item.Product;
                        txtDOS.Text = item.DOS;
                        // Removes the two icon image tags embedded in the expiry text, leaving
                        // only its words.
                        txtWarranty.Text = item.ED.Replace("<img src='/warranty/img/tick.png' />", "").Replace("<img src='/warranty/img/close.png' />", "");
                        gInfo.IsVisible = true;
                    }
                }
                catch (Exception ex)
                {
                    // Network errors, HTTP error statuses and JSON parse failures all land here;
                    // the finally block restores the buttons either way.
                    await DisplayAlert("Error", ex.Message, "OK");
                }
                finally
                {
                    btnCheck.IsEnabled = true;
                    btnScan.IsEnabled = true;
                    btnCheck.Text = "Check";
                }
            }
            else
                await DisplayAlert("Alert", "Please enter Series Number", "OK");
            btnCheck.IsEnabled = true;
        }
        private async void OnImageNameTapped(object sender, EventArgs args)
        {
            try
            {
                // Copies the serial from the service reply, not the typed one.
                await Clipboard.SetTextAsync(txtSN2.Text);
                await DisplayAlert("Info","Copy SN successful!" , "OK");
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
