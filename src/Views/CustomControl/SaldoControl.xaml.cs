/*
 * Binds a new SaldoViewModel and, on tap, shows a connection info popup unless the MQTT client is
 * connected, otherwise the saldo info popup.
 */
using CommunityToolkit.Maui.Views;
using zendavio.time.Mqtt;
using static zendavio.time.Mqtt.Handler;
using zendavio.time.ViewModels;

namespace zendavio.time.Views.CustomControl;

public partial class SaldoControl : ContentView
{
    /// <summary>
    /// Static, so each new control overwrites the one shared reference.
    /// </summary>
    static SaldoViewModel viewModel;
    public SaldoControl()
    {
        InitializeComponent();
        BindingContext = viewModel = new SaldoViewModel();
    }

    private async void ShowPopup_Tapped(object sender, EventArgs e)
    {
        if (!DependencyService.Get<MqttInstance>().MqttHandler.MqttClientConnectionState.Equals(MqttClientConnectionStateEnum.Connected))
        {
            await Shell.Current.CurrentPage.ShowPopupAsync(new ConnectInfoPopup());
        }
        else
        {
            await Shell.Current.CurrentPage.ShowPopupAsync(new SaldoInfoPopup());
        }
    }
}
