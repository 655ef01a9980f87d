/*
 * Fills the About window's version and build date from AppInfo and centres the window at 420 by
 * 320.
 */
using Microsoft.UI.Xaml;
using Velrero.Client.Dialogs;

namespace Velrero.Client.AppWindows
{
    public sealed partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();

            _Version.Text = "Version " + AppInfo.InformationalVersion.Trim();
            _BuildDate.Text = "Built " + AppInfo.BuildDateFormatted;
            AppWindowsHelper.CenterWindow(this, 420, 320);
        }
    }
}
