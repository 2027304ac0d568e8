using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using cctvsupertool.Pages;
using cctvsupertool.Views;
using WarrantyService;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

// Device and Application state is global: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace cctvsupertool.Tests
{
    /// <summary>Drives the real App through the phone stand-in, as a person would.</summary>
    public class AppTests : IDisposable
    {
        readonly StringWriter output = new StringWriter();
        /// <summary>
        /// GetTempFileName creates the file empty, and xUnit builds a new instance for each test,
        /// so each test gets its own preferences file.
        /// </summary>
        readonly string preferences = Path.GetTempFileName();

        public AppTests()
        {
            Console.SetOut(output);
            Environment.SetEnvironmentVariable("PHONE_PREFERENCES", preferences);
            // Environment variables are process-wide and stay set after a test, so each test
            // starts with permissions granted and location switched off unless it sets them.
            Environment.SetEnvironmentVariable("PHONE_PERMISSIONS", null);
            Environment.SetEnvironmentVariable("PHONE_LOCATION", null);
        }

        public void Dispose() => File.Delete(preferences);

        /// <summary>Starts the app with these saved preferences, then runs the phone's commands.</summary>
        Phone.Phone Start(string saved, params string[] commands)
        {
            // Written before the Phone is built, because its constructor already starts the app,
            // which reads its saved state from Preferences.
            File.WriteAllText(preferences, saved);
            var phone = new Phone.Phone();
            foreach (var command in commands)
                phone.Command(command);
            return phone;
        }

        /// <summary>
        /// Static, so the server starts once for the whole run and every warranty test shares it.
        /// </summary>
        static Microsoft.AspNetCore.Builder.WebApplication warrantyService;

        /// <summary>The app's fixed warranty address reaches the local service through the proxy.</summary>
        static void UseWarrantyService()
        {
            if (warrantyService == null)
            {
                // Port 0 lets the system pick a free port, and Urls then gives the address that
                // the proxy below points at.
                warrantyService = WarrantyServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
                warrantyService.StartAsync().Wait();
            }
            WebRequest.DefaultWebProxy = new WebProxy(warrantyService.Urls.First());
        }

        static string Text(Phone.Phone phone, string name) =>
            phone.Find(name) is Label label ? label.Text : ((InputView)phone.Find(name)).Text;

        [Fact]
        public void LaunchShowsTheSplashUnlessALoginOrChangeIsSaved()
        {
            // With empty preferences the splash shows first. Do keeps waiting through its
            // two-second delay because the async OnAppearing counts as running.
            var phone = Start("");
            Assert.IsType<AppShell>(phone.App.MainPage);
            Assert.IsType<MainPage>(phone.Top);
            Assert.Matches("== SplashPage(.|\n)*== MainPage", output.ToString());
            Assert.DoesNotContain("SDK initialised", output.ToString());

            // Each saved line is one key=value. A saved login or change skips the splash, and of
            // these two only the one with ads=1 initialises the ads SDK.
            foreach (var saved in new[] { "login=true\nads=1", "change=true" })
            {
                output.GetStringBuilder().Clear();
                phone = Start(saved);
                Assert.IsType<AppShell>(phone.App.MainPage);
                Assert.DoesNotContain("SplashPage", output.ToString());
                Assert.Equal(saved.Contains("ads=1"), output.ToString().Contains("Ads: SDK initialised"));
            }
        }

        [Fact]
        public void MainMenuButtonsOpenTheirPages()
        {
            var phone = Start("login=true", "tap btnWarranty");
            Assert.IsType<WarrantyCheck>(phone.Top);
            phone.Command("back");
            Assert.IsType<MainPage>(phone.Top);
            phone.Command("tap btnHDD");
            Assert.IsType<HDDCalc>(phone.Top);
            Assert.Contains("Ads: interstitial YOUR_ANDROID_INTERSTITIAL_AD_UNIT_ID asked for", output.ToString());
            Assert.Contains("Ads: interstitial asked to show", output.ToString());
        }

        [Fact]
        public void HddCalcGivesTheDiskSpace()
        {
            // 4 x 2048 x 24 x 30 = 5,898,240; / 8 = 737,280; x 3600 = 2,654,208,000; / 1024 / 1024
            // = 2531.25 GB; / 1024 = 2.47 TB.
            var phone = Start("login=true", "tap btnHDD", "type txtCameras 4", "type txtBitrate 2048", "type txtHours 24", "type txtDays 30", "tap btnCalc");
            Assert.Equal("2531.25 GB (2.47 TB)", Text(phone, "lblResult"));
        }

        [Fact]
        public void HddCalcAlertsOnAFieldThatIsNotAPositiveNumber()
        {
            var phone = Start("login=true", "tap btnHDD", "type txtCameras four", "type txtBitrate 2048", "type txtHours 24", "type txtDays 30", "tap btnCalc");
            Assert.Contains("Alert Alert: Please enter Number of cameras [OK]", output.ToString());
            phone.Command("type txtCameras 4");
            // With nothing after the name, the field becomes empty and fails to parse. No run got
            // past the checks, so the result label is still empty.
            phone.Command("type txtDays ");
            phone.Command("tap btnCalc");
            Assert.Contains("Alert Alert: Please enter Days to keep [OK]", output.ToString());
            Assert.Equal("", Text(phone, "lblResult"));
        }
    
        [Fact]
        public void WarrantyLookupShowsTheDetailsWithoutImageTags()
        {
            UseWarrantyService();
            var phone = Start("login=true", "tap btnWarranty", "type txtSN NV8CH0001", "tap btnCheck");
            Assert.True(phone.Find("gInfo") is VisualElement { IsVisible: true });
            // These values come from the service's warranty.json. The service appends an image tag
            // to the end date, and txtWarranty must show only the date.
            Assert.Equal(new[] { "Northcam", "NV8CH0001", "NVR 8 channels", "2025-03-15", "2035-03-15" },
                new[] { "txtBrand", "txtSN2", "txtProduct", "txtDOS", "txtWarranty" }.Select(name => Text(phone, name)));

            phone.Command("type txtSN IPC2MP0002");
            phone.Command("tap btnCheck");
            Assert.Equal("2021-01-10", Text(phone, "txtWarranty"));
        }

        [Fact]
        public void WarrantyLookupErrorsShowNoDetails()
        {
            UseWarrantyService();
            // For an unknown serial the service answers with empty text, so the grid shown by the
            // first lookup is hidden again and no alert is raised.
            var phone = Start("login=true", "tap btnWarranty", "type txtSN NV8CH0001", "tap btnCheck", "type txtSN UNKNOWN", "tap btnCheck");
            Assert.False(((VisualElement)phone.Find("gInfo")).IsVisible);
            Assert.DoesNotContain("Alert", output.ToString());

            // Starting and then stopping a listener yields a loopback port that nothing listens
            // on, so requests through this proxy are refused.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://" + closed.LocalEndpoint);
            closed.Stop();
            phone.Command("type txtSN ");
            phone.Command("tap btnCheck");
            Assert.Contains("Alert Alert: Please enter Series Number [OK]", output.ToString());
            Assert.DoesNotContain("Alert Error", output.ToString());

            phone.Command("type txtSN NV8CH0001");
            phone.Command("tap btnCheck");
            Assert.Contains("Alert Error: ", output.ToString());
            Assert.False(((VisualElement)phone.Find("gInfo")).IsVisible);
            var check = (Button)phone.Find("btnCheck");
            Assert.True(check.IsEnabled && phone.Find("btnScan") is Button { IsEnabled: true });
            Assert.Equal("Check", check.Text);
        }
    
        [Fact]
        public void ScanPutsTheParsedSerialInTxtSN()
        {
            var phone = Start("login=true", "tap btnWarranty", "tap btnScan", "tap btnLight");
            Assert.Contains("Torch: ", output.ToString());
            // "SN:" followed by text and a comma gives ABC123. Two lines give the second, XYZ789,
            // after the phone turns \n into a line break. Plain RAW1 is kept whole.
            foreach (var (code, serial) in new[] { ("SN:ABC123,MODEL:X", "ABC123"), ("Model\\nXYZ789", "XYZ789"), ("RAW1", "RAW1") })
            {
                phone.Command("scan " + code);
                Assert.IsType<WarrantyCheck>(phone.Top);
                Assert.Equal(serial, Text(phone, "txtSN"));
                phone.Command("tap btnScan");
            }
            phone.Command("tap btnClose");
            Assert.IsType<WarrantyCheck>(phone.Top);
        }

        [Fact]
        public void ScanWithTheCameraRefusedShowsTheAlert()
        {
            Environment.SetEnvironmentVariable("PHONE_PERMISSIONS", "denied");
            var phone = Start("login=true", "tap btnWarranty", "tap btnScan");
            Assert.Contains("Alert Error: Can't use Camera [OK]", output.ToString());
            Assert.IsType<WarrantyCheck>(phone.Top);
        }

        [Fact]
        public async Task CopyPutsTheShownSerialOnTheClipboard()
        {
            UseWarrantyService();
            // txtSN changes to OTHER without a new lookup, yet the copy takes the serial of the
            // shown details, HDD4TB0003.
            Start("login=true", "tap btnWarranty", "type txtSN HDD4TB0003", "tap btnCheck", "type txtSN OTHER", "tap iCopy");
            Assert.Equal("HDD4TB0003", await Clipboard.GetTextAsync());
            Assert.Contains("Alert Info: Copy SN successful! [OK]", output.ToString());
        }
    
        [Fact]
        public void ResumeStoresTheLocation()
        {
            Environment.SetEnvironmentVariable("PHONE_LOCATION", "13.7563309,100.5017651");
            Start("login=true", "resume");
            // The stored coordinates are rounded to six places: 13.7563309 becomes 13.756331 and
            // 100.5017651 becomes 100.501765. The file keeps the full round-trip values.
            Assert.Equal((13.756331, 100.501765), (App.lat, App.lng));
            Assert.Contains("latitude=13.7563309\nlongitude=100.5017651", File.ReadAllText(preferences));
            Assert.NotEmpty(App.hostAddress);
        }

        [Fact]
        public void ResumeKeepsTheOldLocationWhenItIsRefusedOrSwitchedOff()
        {
            App.lat = 1;
            App.lng = 2;
            // The first resume runs with location switched off, the second with a location but
            // permission denied, and neither changes the coordinates.
            var phone = Start("login=true", "resume");
            Environment.SetEnvironmentVariable("PHONE_LOCATION", "13.7563309,100.5017651");
            Environment.SetEnvironmentVariable("PHONE_PERMISSIONS", "denied");
            phone.Command("resume");
            Assert.Equal((1.0, 2.0), (App.lat, App.lng));
            // The file is exactly as written, so neither resume saved a latitude or longitude.
            Assert.Equal("login=true", File.ReadAllText(preferences));
        }
    }
}
