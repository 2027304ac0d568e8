// Stand-in for the ad network's plug-in (assembly Plugin.MtAdmob): serves no ad, and prints one
// line for each thing the app asks of it.
using System;
using Xamarin.Forms;

namespace MarcTron.Plugin
{
    public class CrossMTAdmob
    {
        public static CrossMTAdmob Current { get; } = new CrossMTAdmob();

        public void InitializeSDK() => Console.WriteLine("Ads: SDK initialised");

        public void LoadInterstitial(string adUnitId) => Console.WriteLine($"Ads: interstitial {adUnitId} asked for; none served");

        public void ShowInterstitial() => Console.WriteLine("Ads: interstitial asked to show; none served");
    }
}

namespace MarcTron.Plugin.Controls
{
    /// <summary>A banner's place on the page; no banner is ever served into it.</summary>
    public class MTAdView : View
    {
        public string AdsId { get; set; }
    }
}
