/*
 * Builds the shell from its XAML; the constructor does nothing more.
 */
using Xamarin.Forms;

namespace cctvsupertool.Views
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}
