/*
 * Builds the app shell, registers navigation routes for three pages, and keeps bdeTab in step with
 * the shared App.config and App.requestStatus objects. The tab is visible only while config
 * reports HasBDE, and it is enabled only while the status string equals the ClockedIn name. Each
 * tab update is posted to the main thread.
 */
using System.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using zendavio.time.Models;
using zendavio.time.Views;

namespace zendavio.time
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
            App.config.PropertyChanged += Config_PropertyChanged;
            App.requestStatus.PropertyChanged += RequestStatus_PropertyChanged;
            Routing.RegisterRoute(nameof(ClockPage), typeof(ClockPage));
            Routing.RegisterRoute(nameof(BDEClockPage), typeof(BDEClockPage));
            Routing.RegisterRoute(nameof(CustomBDEPage), typeof(CustomBDEPage));
        }

        private void RequestStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change re-checks the whole status by comparing it with the enum
            // member's name as a string.
            if (!App.requestStatus.Status.Equals(RequestStatusEnum.ClockedIn.ToString()))
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    bdeTab.IsEnabled = false;
                });
                return;
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                bdeTab.IsEnabled = true;
            });
        }

        private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Visibility is re-read on every config property change, not only when HasBDE
                // changes.
                bdeTab.IsVisible = App.config.HasBDE;
            });
        }
    }
}
