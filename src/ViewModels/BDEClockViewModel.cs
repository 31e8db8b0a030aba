/*
 * Records one clock booking each time its page appears. The Param query property supplies a task
 * as escaped JSON, and OnAppearing subscribes to request-status, MQTT-connection and
 * backend-status changes before calling HandleBDE. HandleBDE builds a start or end booking from
 * the task, styles the page to match, saves the booking to the local database and, when online,
 * asks the MQTT instance to transmit outstanding messages. A five-second one-shot timer then
 * navigates back for favorite or custom tasks. OnDisappearing removes the same three handlers that
 * OnAppearing adds.
 */
using zendavio.time.Models;
using zendavio.time.Mqtt;
using static zendavio.time.Mqtt.Handler;
using zendavio.time.Data;
using System.ComponentModel;
using Newtonsoft.Json;
using zendavio.time.Resources.Languages;
using Microsoft.Extensions.Logging;

namespace zendavio.time.ViewModels;

[QueryProperty(nameof(Param), nameof(Param))]
public class BDEClockViewModel : BaseViewModel
{
    /// <summary>
    /// One-shot timer created at the end of HandleBDE and disposed inside its own callback.
    /// </summary>
    private System.Threading.Timer pop;
    private RequestStatus requestStatus;
    private MqttInstance mqttConnection;

    private string headline;
    public string Headline { 
        get => headline; 
        set => SetProperty(ref headline, value);
    }

    private string type;
    public string Type
    {
        get => type;
        set => SetProperty(ref type, value);
    }

    private string color;
    public string Color 
    { 
        get => color; 
        set => SetProperty(ref color, value);
    }

    private string checkIconImageSource;
    public string CheckIconImagesource
    {
        get => checkIconImageSource;
        set => SetProperty(ref checkIconImageSource, value);
    }

    private string time;
    public string Time 
    { 
        get => time; 
        set => SetProperty(ref time, value);
    }

    /// <summary>
    /// True only while the MQTT client is connected and the backend status is "Online";
    /// ConnectionHandling recomputes it on every subscribed change.
    /// </summary>
    bool online;
    TaskModel task;

    // Set To Task Passed from Task View
    public string Param
    {
        set
        {
            // The value arrives URI-escaped, so it is unescaped before JSON deserialization;
            // HandleBDE dereferences task, so this must run before OnAppearing.
            task = JsonConvert.DeserializeObject<TaskModel>(Uri.UnescapeDataString(value));
        }
    }

    internal void OnAppearing()
    {
        requestStatus = App.requestStatus;
        requestStatus.PropertyChanged += ProcessStatusConfirmation;

        mqttConnection = DependencyService.Get<MqttInstance>();
        // Computes online before HandleBDE reads it; the subscriptions below keep it current
        // afterwards.
        ConnectionHandling();

        mqttConnection.MqttHandler.PropertyChanged += ProcessConnectionStatusChange;
        App.backendStatus.PropertyChanged += ProcessConnectionStatusChange;

        // HandleBDE is async void and not awaited, so OnAppearing returns before the booking is
        // saved.
        HandleBDE();
    }

    internal void OnDisappearing()
    {
        // Without these removals, every reappearance would add another copy of each handler.
        requestStatus.PropertyChanged -= ProcessStatusConfirmation;
        mqttConnection.MqttHandler.PropertyChanged -= ProcessConnectionStatusChange;
        App.backendStatus.PropertyChanged -= ProcessConnectionStatusChange;
    }

    void ProcessConnectionStatusChange(object sender, PropertyChangedEventArgs e)
    {
        ConnectionHandling();
    }

    void ProcessStatusConfirmation(object sender, PropertyChangedEventArgs e)
    {
        // Reacts to any property change on requestStatus, whichever property it was.
        Headline = Languages.clockConfirmed ?? "";
    }

    async void HandleBDE()
    {
        // Create a new BDE entry
        BookingModel booking = new BookingModel();
        // Local time, used both as the stored timestamp and as the displayed Time text.
        booking.TimeStamp = DateTime.Now;
        booking.State = BookingState.Created;
        booking.ProjectDetails = JsonConvert.SerializeObject(task);
        booking.DeviceID = App.identity.UniqueAppId;

        // determine if booking is a project start or end
        if (task.Status.Equals(TaskModelStatus.Active))
        {
            // An active task means this booking starts the project; any other status ends it.
            Type = Languages.bookingTypeDeclarationProjectStart ?? "";
            Color = "#8FB372";
            CheckIconImagesource = "check_gruen.png";

            booking.Type = BookingModelType.ProjectStart;
        }
        else
        {
            Type = Languages.bookingTypeDeclarationProjectEnd ?? "";
            Color = "#d68d41";
            CheckIconImagesource = "check_orange.png";

            booking.Type = BookingModelType.ProjectEnd;
        }

        // Fill time accordingly
        Time = booking.TimeStamp.ToString("HH:mm:ss") + " |  " + booking.TimeStamp.ToString("ddd, dd.MM.yyyy");

        // save it to the db
        await SaveItToDB(booking);

        // The booking is already saved locally at this point, whether or not a connection exists.
        if (online)
        {  
            mqttConnection.TransmitOutstandingMessages();
            // Feedback Customer about action
            Headline = Languages.clockFeedbackOnline ?? "";
        }
        else
        {
            // Feedback Customer about action
            Headline = Languages.clockFeedbackOffline ?? "";
        }

        // set up a timer to navigate back after a few seconds
        pop = new System.Threading.Timer(HandleResponse, null, 5000, 0);
    }

    private async Task SaveItToDB(BookingModel booking)
    {
        TimeDatabase database = new TimeDatabase();
        await database.SaveTimeBooking(booking);

    }

    /// <summary>
    /// The timer was created with due time 5000 and period 0, so it fires once on a thread-pool
    /// thread; navigation is therefore marshalled to the main thread.
    /// </summary>
    private async void HandleResponse(Object stateInfo)
    {
        // Disable timeout routine
        pop.Dispose();

        // A favorite task pops one page, a custom task pops two, and any other type stays put;
        // navigation exceptions are swallowed.
        if (task.Type.Equals(TaskModelType.Favorite))
        {
            try
            {
                await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.GoToAsync(".."));
            }
            catch (Exception) { }
        }
        
        if (task.Type.Equals(TaskModelType.Custom))
        {
            try
            {
                await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.GoToAsync("../.."));
            }
            catch (Exception) { }
        
        }
    }

    void ConnectionHandling()
    {
        // Example: connected MQTT but backend status "Offline" sets online to false.
        if (mqttConnection.MqttHandler.MqttClientConnectionState.Equals(MqttClientConnectionStateEnum.Connected) && App.backendStatus.Status.Equals("Online"))
        {
            online = true;
            return;
        }

        online = false;
    }
}
