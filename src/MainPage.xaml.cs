/*
 * Main menu page that preloads a platform-specific interstitial ad when constructed, and whose
 * buttons push the warranty or HDD page; the ad is shown only after opening the HDD page.
 */
using System;
using Xamarin.Forms;
using MarcTron.Plugin;

namespace cctvsupertool
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();

            // Platforms other than iOS and Android load no interstitial here.
            if (Device.RuntimePlatform == Device.iOS)
            {
                CrossMTAdmob.Current.LoadInterstitial("YOUR_IOS_INTERSTITIAL_AD_UNIT_ID");
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                CrossMTAdmob.Current.LoadInterstitial("YOUR_ANDROID_INTERSTITIAL_AD_UNIT_ID");
            }
        }

        private void btnWarranty_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Pages.WarrantyCheck());
        }

        private void btnHDD_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Pages.HDDCalc());
            // Runs right after starting the navigation, without awaiting it.
            CrossMTAdmob.Current.ShowInterstitial();
        }
    }
}
