/*
 * Performs one clock-in or clock-out and then navigates back. Shell fills Param with a JSON
 * ClockParam that carries the absence reason and the presumed current status. OnAppearing wires
 * change handlers, works out whether MQTT and the backend are both online, and runs
 * HandleClocking. HandleClocking sends a status toggle over MQTT or, when offline or on failure,
 * stores a booking in the local database. Either path shows a feedback headline and starts a
 * three-second one-shot timer whose callback returns to the previous page.
 * ConnectInfoPopupViewModel separately tracks only the MQTT connection and shows a connected or
 * not-connected text.
 */
using zendavio.time.Data;
using zendavio.time.Models;
using zendavio.time.Mqtt;
using Newtonsoft.Json;
using System.ComponentModel;

namespace zendavio.time.ViewModels
{
    [QueryProperty("Param", nameof(Param))]
    public class ClockViewModel : BaseViewModel
    {
        /// <summary>
        /// Write-only query target; the value is URL-unescaped before deserializing. A null Status
        /// leaves PresumedCurrentStatus at its empty default, which HandleClocking treats as
        /// neither clocked in nor clocked out.
        /// </summary>
        public string Param
        {
            set
            {
                ClockParam parameter = JsonConvert.DeserializeObject<ClockParam>(Uri.UnescapeDataString(value));
                SelectedAbsentReason = parameter.ReasonId;
                if (parameter.Status != null)
                {
                    PresumedCurrentStatus = parameter.Status;
                }
            }
        }

        /// <summary>
        /// Compared against RequestStatusEnum names; it describes the state before this clock
        /// action.
        /// </summary>
        private string PresumedCurrentStatus { get; set; } = string.Empty;

        private int SelectedAbsentReason { get; set; }

        private RequestStatus requestStatus;

        public ClockViewModel()
        {
            
        }

        internal void OnAppearing()
        {
            // mqttConnection must be resolved before ConnectionHandling and HandleClocking read
            // it, and online must be set before HandleClocking uses it.
            requestStatus = App.requestStatus;
            requestStatus.PropertyChanged += ProcessStatusConfirmation;
            mqttConnection = DependencyService.Get<MqttInstance>();
            this.ConnectionHandling();
            mqttConnection.MqttHandler.PropertyChanged += ProcessConnectionStatusChange;
            App.backendStatus.PropertyChanged += ProcessConnectionStatusChange;
            this.HandleClocking();
        }

        /// <summary>
        /// Removes the three handlers OnAppearing added, using the requestStatus instance captured
        /// there.
        /// </summary>
        internal void OnDisappearing()
        {
            requestStatus.PropertyChanged -= ProcessStatusConfirmation;
            mqttConnection.MqttHandler.PropertyChanged -= ProcessConnectionStatusChange;
            App.backendStatus.PropertyChanged -= ProcessConnectionStatusChange;
        }

        /// <summary>
        /// Any property change on the shared request status, whichever property it is, switches the
        /// headline to the confirmed text.
        /// </summary>
        private void ProcessStatusConfirmation(object? sender, PropertyChangedEventArgs e)
        {
            Headline = Resources.Languages.Languages.clockConfirmed ?? "";
        }

        private void ProcessConnectionStatusChange(object? sender, PropertyChangedEventArgs e)
        {
            this.ConnectionHandling();
        }

        private MqttInstance mqttConnection;

        private String headline;
        public String Headline
        {
            get { return headline; }
            set { this.SetProperty(ref headline, value); }
        }

        private String type;
        public String Type
        {
            get { return type; }
            set { this.SetProperty(ref type, value); }
        }

        private String time;
        public String Time
        {
            get { return this.time; }
            set { this.SetProperty(ref this.time, value); }
        }

        private string color = "#ffffff";
        public string Color
        {
            get { return color; }
            set { this.SetProperty(ref color, value); }
        }

        private string checkIconImageSource;
        public string CheckIconImagesource
        {
            get { return checkIconImageSource; }
            set { this.SetProperty(ref checkIconImageSource, value); }
        }

        /// <summary>
        /// Shows the action opposite to the presumed status: clocked in offers clock out in orange,
        /// and clocked out offers clock in in green; any other status leaves those fields
        /// unchanged. Only a SendSuccess result stays on the MQTT path. Connection errors, send
        /// errors and every other state fall back to SaveItToDB.
        /// </summary>
        private void HandleClocking()
        {
            if (this.PresumedCurrentStatus.Equals(RequestStatusEnum.ClockedIn.ToString()))
            {
                this.Type = Resources.Languages.Languages.clockOut ?? "";
                this.Color = "#D68D41";
                this.CheckIconImagesource = "check_orange.png";
            } else if (this.PresumedCurrentStatus.Equals(RequestStatusEnum.ClockedOut.ToString()))
            {
                this.Type = Resources.Languages.Languages.clockIn ?? "";
                this.Color = "#8FB372";
                this.CheckIconImagesource = "check_gruen.png";
            }

            this.Time = $"{DateTime.Now:HH:mm:ss} |  {DateTime.Now:ddd, dd.M.yyyy}";

            if (online)
            {
                var status = mqttConnection.SendStatusToggle(new RequestStatus(SelectedAbsentReason));
                switch (status.RequestState)
                {
                    case SendResponse.State.SendSuccess:
                        Headline = Resources.Languages.Languages.clockFeedbackOnline ?? "";
                        // A period of 0 makes the timer fire once, 3000 ms after creation.
                        pop = new System.Threading.Timer(this.HandleResponse, null, 3000, 0);
                        break;
                    case SendResponse.State.ConnectionError:
                    case SendResponse.State.SendError:
                        this.SaveItToDB();
                        break;
                    default:
                        this.SaveItToDB();
                        break;
                }
            } else
            {
                this.SaveItToDB();
            }
        }

        /// <summary>
        /// Stores the booking with the current time, the type derived from the presumed status and
        /// the selected absence reason. It then shows the offline feedback and starts the same
        /// one-shot return timer.
        /// </summary>
        private async void SaveItToDB()
        {
            BookingModel model = new BookingModel();
            model.TimeStamp = DateTime.Now;
            model.Type = TranslateType();
            model.AbsentReasonId = SelectedAbsentReason;
            TimeDatabase tdb = new TimeDatabase();
            await tdb.SaveTimeBooking(model);
            Headline = Resources.Languages.Languages.clockFeedbackOffline ?? "";
            pop = new System.Threading.Timer(this.HandleResponse, null, 3000, 0);
        }

        /// <summary>
        /// ClockedIn becomes End; ClockedOut and any unrecognized or empty status become Begin.
        /// </summary>
        private BookingModelType TranslateType()
        {
            if (this.PresumedCurrentStatus.Equals(RequestStatusEnum.ClockedIn.ToString()))
            {
                return BookingModelType.End;
            }
            else if (this.PresumedCurrentStatus.Equals(RequestStatusEnum.ClockedOut.ToString()))
            {
                return BookingModelType.Begin;
            }
            return BookingModelType.Begin;
        }

        private System.Threading.Timer? pop;

        /// <summary>
        /// Runs as a thread-pool timer callback, so the navigation back is marshalled to the main
        /// thread; exceptions from that navigation are caught and dropped.
        /// </summary>
        private async void HandleResponse(object? stateInfo)
        {
            pop.Dispose();
            try
            {
                await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.GoToAsync(".."));
            }
            catch (Exception)
            {
            }
        }

        private bool online;
        /// <summary>
        /// Online requires both a connected MQTT client and a backend status of exactly "Online"; a
        /// change event from either source re-runs this check.
        /// </summary>
        private void ConnectionHandling()
        {
            if (this.mqttConnection.MqttHandler.MqttClientConnectionState.Equals(Mqtt.Handler.MqttClientConnectionStateEnum.Connected)
                && App.backendStatus.Status.Equals("Online"))
            {
                this.online = true;
            } else
            {
                this.online = false;
            }
        }
    }

    /// <summary>
    /// Tracks only the MQTT client state for the connection info popup, hiding the connect controls
    /// while connected.
    /// </summary>
    public class ConnectInfoPopupViewModel : BaseViewModel
    {
        private string connectionState;

        public ConnectInfoPopupViewModel()
        {
            this.mqttConnection = DependencyService.Get<MqttInstance>();
            this.ConnectionHandling();
            // Every property change on the handler re-evaluates the state, not only changes of the
            // connection state.
            mqttConnection.MqttHandler.PropertyChanged += (s, e) =>
            {
                this.ConnectionHandling();
            };
        }

        private void ConnectionHandling()
        {
            if (this.mqttConnection.MqttHandler.MqttClientConnectionState.Equals(Mqtt.Handler.MqttClientConnectionStateEnum.Connected))
            {
                this.ConnectionState = Resources.Languages.Languages.connected ?? "";
                this.ShowConnectElements = false;
            } else
            {
                this.ConnectionState = Resources.Languages.Languages.notConnected ?? "";
                this.ShowConnectElements = true;
            }
        }

        public string ConnectionState
        {
            get { return connectionState; }
            set { this.SetProperty(ref connectionState, value); }
        }

        private bool showConnectElements;
        public bool ShowConnectElements
        {
            get { return showConnectElements; }
            set { this.SetProperty(ref showConnectElements, value); }
        }

        private MqttInstance mqttConnection;

    }
}
