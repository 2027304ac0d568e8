using System.Threading.Tasks;
using Xamarin.Forms;

namespace cctvsupertool.Views
{
    public partial class SplashPage : ContentPage
    {
        public SplashPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the app's name for about two seconds, then opens the shell.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await Task.Delay(2000);
            Application.Current.MainPage = new AppShell();
        }
    }
}
