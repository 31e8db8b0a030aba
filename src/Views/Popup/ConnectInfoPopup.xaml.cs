/*
 * Shows a popup bound to its own view model; Connect starts the MQTT instance from
 * DependencyService, and Dismiss closes the popup.
 */
using CommunityToolkit.Maui.Views;
using zendavio.time.ViewModels;

namespace zendavio.time.Views;
public partial class ConnectInfoPopup : Popup
{
    ConnectInfoPopupViewModel viewModel;

    public ConnectInfoPopup()
    {
        BindingContext = viewModel = new ConnectInfoPopupViewModel();
        InitializeComponent();
    }

    // Button Klick Connection
    private void Connect_Clicked(object sender, EventArgs e)
    {
        // Looks up the instance again on every click; the popup stays open afterwards.
        DependencyService.Get<Mqtt.MqttInstance>().Start();
    }

    // Button Klick Schließen
    private void Dismiss_Clicked(object sender, EventArgs e)
    {
        Close();
    }
}
