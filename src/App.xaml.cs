/*
 * Manages the app lifecycle and the app-wide shared state held in static fields. On start and
 * resume it creates any missing shared models and starts the MQTT client from DependencyService.
 * It then routes Shell to TimePage or IdentifyPage depending on identity verification, loads the
 * stored configuration, subscribes to the customer's backend topic and starts location lookup when
 * GPS acquisition is enabled. On sleep it marks the app as sleeping, detaches the connection
 * handler and stops MQTT. A disconnect prompts the user to reconnect or stay offline, and the MQTT
 * instance's WaitForUserDecision flag keeps a second prompt from opening until the first is
 * answered.
 */
using zendavio.time.LocationService;
using zendavio.time.Models;
using static zendavio.time.Resources.Languages.Languages;

namespace zendavio.time;

using zendavio.time.Data;
using zendavio.time.Mqtt;
using Microsoft.Maui.ApplicationModel;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;

public partial class App : Application
{
    //-------------------------------------------
    // Members
    //-------------------------------------------
    private static MqttInstance mqttConnection;
    /// <summary>
    /// Set true in TerminateMqttClientConnection and false in InitializeInfrastructure; while true,
    /// ConnectionHandling returns without prompting.
    /// </summary>
    private static bool sleep;

    public static BackendStatusModel backendStatus;
    public static IdentifyModel? identity;
    public static SaldoModel? saldo;
    public static ObservableCollection<BookingModel>? bookings;
    /// <summary>
    /// Given defaults at type load so pages reading these before OnStart see a value rather than
    /// null.
    /// </summary>
    public static RequestStatus? requestStatus = new RequestStatus { Status = "?" };
    public static GeoLoc? geoLoc;
    public static ConfigModel? config = new ConfigModel { HasBDE = false, GPSAcquisition = false };

    //-------------------------------------------
    // Constructor
    //-------------------------------------------
    public App()
    {
        // Registered before any DependencyService.Get call, so each later Get in this class
        // resolves the registered types.
        DependencyService.Register<MqttInstance>();
        DependencyService.Register<GeoLoc>();
        InitializeComponent();
        MainPage = new AppShell();
    }

    //-------------------------------------------
    // App Context control
    //-------------------------------------------
    protected override void OnStart()
    {
        InitializeInfrastructure();
    }

    protected override void OnSleep()
    {
        TerminateMqttClientConnection();
    }

    protected override void OnResume()
    {
        InitializeInfrastructure();
    }

    /// <summary>
    /// Existing objects are kept on resume so references held elsewhere stay valid. MQTT must be
    /// started before the identity and backend checks, which subscribe through mqttConnection, and
    /// LoadConfig must run before LocationIni, which reads config.GPSAcquisition.
    /// </summary>
    private void InitializeInfrastructure()
    {
        if (saldo == null)
        {
            saldo = new SaldoModel();
        }

        if (requestStatus == null)
        {
            requestStatus = new RequestStatus { Status = "?" };
        }

        if (bookings == null)
        {
            bookings = new ObservableCollection<BookingModel>();
        }

        if (backendStatus == null)
        {
            backendStatus = new BackendStatusModel("Unknown");
        }

        sleep = false;

        EstablishMqttClientConnection();
        CheckLegitimation();
        LoadConfig();
        CheckBackendStatus();
        LocationIni();
    }

    private void CheckBackendStatus()
    {
        if (identity != null && identity.Verified)
        {
            // Removing before adding keeps the handler attached once, even though this runs on
            // every start and resume.
            backendStatus.PropertyChanged -= ProcessBackendStatusChange;
            backendStatus.PropertyChanged += ProcessBackendStatusChange;

            var topics = new List<string> 
            { 
                $"time/backend/{identity.CustomerId}"
            };

            mqttConnection.SubscribeToNewTopics(topics);
        }
    }

    private void ProcessBackendStatusChange(object sender, PropertyChangedEventArgs e)
    {
        // Any status other than exactly "Online" shows the service alert, and WaitForUserDecision
        // is cleared only after the user dismisses it.
        if (backendStatus.Status.Equals("Online") == false)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Current.MainPage.DisplayAlert(serviceTitle ?? "", serviceMessage ?? "", serviceAck ?? "");
                mqttConnection.WaitForUserDecision = false;
            });
        }
    }

    private void LoadConfig()
    {
        var tdb = new TimeDatabase();

        // Blocks the calling thread on Result until the database returns the configuration.
        var _config = Task.Run<ConfigModel>(async () =>
        {
            return await tdb.GetConfiguration();
        }).Result;

        // Copies the three fields into the existing object instead of replacing it, so holders of
        // the old reference see the update.
        if (config != null)
        {
            config.HasBDE = _config.HasBDE;
            config.GPSAcquisition = _config.GPSAcquisition;
            config.LastUpdate = _config.LastUpdate;
        }
        else
        {
            config = _config;
        }
    }

    private async void LocationIni()
    {
        geoLoc = DependencyService.Get<GeoLoc>();

        if (config.GPSAcquisition)
        {
            geoLoc.GetCurrentLocation();
            geoLoc.GetLastLocation();
        }
    }

    private void CheckLegitimation()
    {
        if (identity != null)
        {
            if (identity.Verified)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Shell.Current.GoToAsync("//TimePage");
                });
            }

            if (!identity.Verified)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Shell.Current.GoToAsync("//IdentifyPage");
                });
            }

            // Same remove-then-add pattern as for backendStatus, so repeated resumes do not stack
            // handlers.
            identity.PropertyChanged -= ProcessIdentityChange;
            identity.PropertyChanged += ProcessIdentityChange;
        }
    }

    /// <summary>
    /// Every identity property change re-evaluates Verified, re-subscribing to the customer's
    /// backend topic and navigating to the matching page.
    /// </summary>
    private void ProcessIdentityChange(object sender, PropertyChangedEventArgs e)
    {
        if (identity.Verified)
        {
            var topics = new List<string> { $"time/backend/{identity.CustomerId}" };
            mqttConnection.SubscribeToNewTopics(topics);

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Shell.Current.GoToAsync("//TimePage");
            });
        }

        if (!identity.Verified)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Shell.Current.GoToAsync("//IdentifyPage");
            });
        }
    }

    private void EstablishMqttClientConnection()
    {
        mqttConnection = DependencyService.Get<MqttInstance>();
        mqttConnection.Start();
        // Paired with the removal in TerminateMqttClientConnection, so each start and sleep cycle
        // adds and removes one subscription.
        mqttConnection.MqttHandler.PropertyChanged += ProcessConnectionStatusChange;
    }

    private void TerminateMqttClientConnection()
    {
        sleep = true;
        mqttConnection.MqttHandler.PropertyChanged -= ProcessConnectionStatusChange;
        mqttConnection.Stop();
    }

    private void ProcessConnectionStatusChange(object sender, PropertyChangedEventArgs e)
    {
        ConnectionHandling();
    }

    private void ConnectionHandling()
    {
        if (sleep)
        {
            return;
        }

        // If a decision is already pending, nothing happens. For example, a second Disconnected
        // event while the dialog is open is ignored.
        if (!mqttConnection.WaitForUserDecision)
        {
            // A connecting state is transitional, so no prompt is shown yet.
            if (mqttConnection.MqttHandler.MqttClientConnectionState.Equals(zendavio.time.Mqtt.Handler.MqttClientConnectionStateEnum.IsConnecting))
            {
                return;
            }

            else if (mqttConnection.MqttHandler.MqttClientConnectionState.Equals(zendavio.time.Mqtt.Handler.MqttClientConnectionStateEnum.Disconnected))
            {
                saldo.Clear();
                // Set before the dialog is queued so that further Disconnected events do not open
                // more dialogs.
                mqttConnection.WaitForUserDecision = true;

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // DisplayAlert returns true for the networkConnect button, which restarts the
                    // client, and false for networkOffline, which stops it. Both paths clear the
                    // pending flag.
                    if (await App.Current.MainPage.DisplayAlert(networkTitle ?? "", networkMessage ?? "", networkConnect ?? "", networkOffline ?? ""))
                    {

                        mqttConnection.Start();
                        mqttConnection.WaitForUserDecision = false;
                    }
                    else
                    {
                        mqttConnection.Stop();
                        mqttConnection.WaitForUserDecision = false;
                    }
                });
            }
        }
    }
}
