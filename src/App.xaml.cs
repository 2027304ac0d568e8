/*
 * Starts the app by loading saved sign-in and settings values from Preferences into the static UI
 * fields, then choosing the first page from them. On each resume it asks for when-in-use location
 * permission. If permission is granted, it records the first resolved host address and the current
 * position in static fields that other code can read. The rounded coordinates go to lat and lng,
 * while the full-precision ones are also saved to Preferences under latitude and longitude.
 */
using cctvsupertool.Core;
using cctvsupertool.Views;
using MarcTron.Plugin;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace cctvsupertool
{
    public partial class App : Application
    {
        /// <summary>
        /// ScannedSerial holds the last scanned serial. lat and lng hold the last location rounded
        /// to six decimals. hostAddress holds the first resolved host address.
        /// </summary>
        public static string ScannedSerial = "";
        public static double lat = 0.0;
        public static double lng = 0.0;
        public static string hostAddress = "";

        public App()
        {
            InitializeComponent();
            checkLogIn();
        }

        private void checkLogIn()
        {
            // Each key falls back to its default when absent, so a fresh install has an ads count
            // of 0, empty credentials and every flag false, which leads to the splash page.
            UI.showAdsCount = Preferences.Get("ads", 0);
            UI.username = Preferences.Get(nameof(UI.username), "");
            UI.password = Preferences.Get(nameof(UI.password), "");
            UI.isChange = Preferences.Get("change", false);
            UI.webname = Preferences.Get("webname1", "");
            UI.isLogin = Preferences.Get("login", false);
            UI.isRegister = Preferences.Get("register", false);

            // A saved login or the change flag both open the shell directly; only when both are
            // false is the splash page shown, wrapped in a NavigationPage so it has a navigation
            // stack to push onto.
            if (UI.isLogin)
            {
                MainPage = new AppShell();
            }
            else if (UI.isChange)
            {
                MainPage = new AppShell();
            }
            else
            {
                MainPage = new NavigationPage(new SplashPage());
            }

            // The ad SDK is initialized only when the saved ads count is positive, so a count of 0
            // or less never starts it.
            if (UI.showAdsCount > 0)
            {
                CrossMTAdmob.Current.InitializeSDK();
            }
        }

        protected override void OnStart()
        {
            Debug.WriteLine("Start");
        }

        protected override void OnSleep()
        {
            Debug.WriteLine("Sleep");
        }

        protected override async void OnResume()
        {
            // Location is refreshed only when permission is granted, either already or after the
            // prompt.
            if (await checkPermission())
                await getCurrentLocation();

            Debug.WriteLine("Resume");

        }

        private async Task<bool> checkPermission()
        {
            // The user is prompted only when the current status is not Granted; any other result
            // of the prompt, such as Denied, makes the method return false.
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }
            if (status != PermissionStatus.Granted)
            {
                return false;
            }
            return true;
        }

        private async Task getCurrentLocation()
        {
            if (await checkPermission())
            {
                // Unsupported, disabled or denied location, or a failed host name lookup, is
                // ignored, so lat and lng keep their previous values.
                try
                {
                    IPHostEntry hostEntry = await Dns.GetHostEntryAsync(Dns.GetHostName());
                    // Only the first address in the list is kept; an empty list leaves hostAddress
                    // unchanged.
                    if (hostEntry.AddressList.Length > 0)
                    {
                        hostAddress = hostEntry.AddressList[0].ToString();
                    }

                    // Medium accuracy with a 100 second timeout; a null location leaves lat, lng
                    // and the saved preferences untouched.
                    var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(100));
                    var location = await Geolocation.GetLocationAsync(request);
                    if (location != null)
                    {
                        // Rounding keeps six decimals, so 12.3456789 becomes 12.345679, while
                        // Preferences store the unrounded values.
                        lat = Math.Round(location.Latitude, 6);
                        lng = Math.Round(location.Longitude, 6);
                        Preferences.Set("latitude", location.Latitude);
                        Preferences.Set("longitude", location.Longitude);
                    }
                }
                catch (FeatureNotSupportedException)
                {
                }
                catch (FeatureNotEnabledException)
                {
                }
                catch (PermissionException)
                {
                }
                catch (SocketException)
                {
                }
            }
        }
    }
}
