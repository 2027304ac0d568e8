using System;
using Xamarin.Forms;

namespace cctvsupertool.Pages
{
    public partial class HDDCalc : ContentPage
    {
        public HDDCalc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// GB = cameras x bitrate (Kbps) / 8 x 3600 x hours x days / 1024 / 1024, and TB = GB / 1024.
        /// A field that is empty or not a positive number raises an alert and keeps the old result.
        /// </summary>
        private async void btnCalc_Clicked(object sender, EventArgs e)
        {
            var fields = new[] { (txtCameras, "Number of cameras"), (txtBitrate, "Bitrate"), (txtHours, "Recording hours"), (txtDays, "Days to keep") };
            double gb = 1;
            foreach (var (entry, name) in fields)
            {
                if (!double.TryParse(entry.Text, out var value) || value <= 0)
                {
                    await DisplayAlert("Alert", "Please enter " + name, "OK");
                    return;
                }
                gb *= value;
            }
            gb = gb / 8 * 3600 / 1024 / 1024;
            lblResult.Text = $"{gb:0.00} GB ({gb / 1024:0.00} TB)";
        }
    }
}
