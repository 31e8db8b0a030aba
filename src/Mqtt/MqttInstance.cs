using zendavio.time.Data;
using zendavio.time.Mqtt;
using zendavio.time.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Timer = System.Threading.Timer;
using Microsoft.Maui.Controls;

namespace zendavio.time.Mqtt;

public class MqttInstance
{
    internal Handler MqttHandler { get; set; }
    public SendResponse MqttResponse { get; private set; }
    public bool WaitForUserDecision { get; set; }

    private static Timer keepConnected;

    public MqttInstance()
    {
        MqttHandler = new Handler();
    }

    /// <summary>
    /// Start the MQTT Instance - If not already connected, connect to server.
    /// </summary>
    internal void Start()
    {
        if (!MqttHandler.MqttClientConnectionState.Equals(Handler.MqttClientConnectionStateEnum.Connected))
        {
            MqttHandler.ConnectAndSubscribe();

            if (keepConnected == null)
            {
                keepConnected = new Timer(CheckAndConnect, null, (int)TimeSpan.FromSeconds(1).TotalMilliseconds, (int)TimeSpan.FromSeconds(5).TotalMilliseconds);
            }
        }
    }

    private void CheckAndConnect(object state)
    {
        if (!WaitForUserDecision)
        {
            if (MqttHandler.MqttClientConnectionState.Equals(Handler.MqttClientConnectionStateEnum.Disconnected))
            {
                MqttHandler.ConnectAndSubscribe();
            }

            if (App.backendStatus.Status.Equals("Online"))
            {
                TransmitOutstandingMessages();
            }
        }
    }

    /// <summary>
    /// Stop the timer which maintains a connection with the MQTT Server and disconnect.
    /// </summary>
    internal void Stop()
    {
        if (keepConnected != null)
        {
            keepConnected.Dispose();
            keepConnected = null;
        }

        if (!MqttHandler.MqttClientConnectionState.Equals(Handler.MqttClientConnectionStateEnum.Disconnected))
        {
            MqttHandler.Disconnect();
        }
    }

    /// <summary>
    /// Subscribe to new topics.
    /// </summary>
    /// <param name="newTopics">List of topics to which the app should subscribe to</param>
    internal void SubscribeToNewTopics(List<string> newTopics)
    {
        MqttHandler.SubscribeToTopics(newTopics);
    }

    /// <summary>
    /// Reply on ping received on analytics/ping
    /// </summary>
    /// <param name="deviceId">Unique device ID</param>
    /// <param name="firbaseId">ID of the Firebase App for console messages</param>
    /// <param name="version">Version of the app</param>
    /// <param name="type">Type of the app</param>
    /// <returns>Response containing state and information what was transmitted</returns>
    public SendResponse PublishPingReply(string deviceId, string firbaseId, string version, string type)
    {
        var topic = "analytics/pingReply/time/" + deviceId;
        var message = $"{{\"Type\":\"{type}\",\"Version\":\"{version}\",\"DeviceId\":\"{deviceId}\",\"FirebaseId\":\"{firbaseId}\"}}";

        return MqttHandler.PublishMessage(JObject.Parse(message), topic);
    }

    /// <summary>
    /// Request online identity verification.
    /// </summary>
    /// <param name="identifyModel">IdentifyModel containing Uid, RegToken, etc.</param>
    /// <returns>Response containing state and information what was transmitted</returns>
    public SendResponse RequestIdentityVerification(IdentifyModel identifyModel)
    {
        var topic = "time/ident/" + identifyModel.RegToken;
        var message = $"{{\"DeviceId\":\"{identifyModel.UniqueAppId}\",\"Token\":\"{identifyModel.RegToken}\"}}";

        return MqttHandler.PublishMessage(JObject.Parse(message), topic);
    }

    /// <summary>
    /// Publish transmit and receive booking(s).
    /// </summary>
    /// <param name="booking">BookingModel containing all necessary information for a booking</param>
    /// <returns>Response containing state and information what was transmitted</returns>
    public SendResponse SendTimeBooking(BookingModel booking)
    {
        var topic = $"time/clock/{App.identity.CustomerId}";
        return MqttHandler.PublishMessage(JsonConvert.SerializeObject(booking), topic);
    }

    /// <summary>
    /// Publish a toggle message to receive an absence/attendance status
    /// </summary>
    /// <returns>Response containing state and information what was transmitted</returns>
    public SendResponse SendStatusRequest()
    {
        var topic = $"time/statusRequest/{App.identity.CustomerId}";
        return MqttHandler.PublishMessage(JsonConvert.SerializeObject(new RequestStatus(App.identity.UniqueAppId, "?")), topic);
    }

    /// <summary>
    /// Publish a toggle message to receive an absence/attendance status
    /// </summary>
    /// <param name="requestStatus">RequestStatus containing necessary identification of device to ask for status change</param>
    /// <returns>Response containing state and information what was transmitted</returns>
    public SendResponse SendStatusToggle(RequestStatus requestStatus)
    {
        var topic = $"time/statusRequest/{App.identity.CustomerId}";
        requestStatus.DeviceId = App.identity.UniqueAppId;
        requestStatus.Status = "Toggle";

        if (App.config.GPSAcquisition)
        {
            // Build request with GEO-Data ('with location' flag set)
            RequestStatusLocMod rs = new RequestStatusLocMod(requestStatus.ReasonId, requestStatus.DeviceId, requestStatus.Status);

            if (App.geoLoc.CLocObj == null && App.geoLoc.LLocObj == null)
            {
                // No (recent) location data available on device
                rs.LocMod = new LocationModel { SysMessage = "No data available" };
            }
            else if (App.geoLoc.CLocObj == null && App.geoLoc.LLocObj != null)
            {
                // No new data available on device but last location
                rs.LocMod = App.geoLoc.LLocObj;
            }
            else if (App.geoLoc.CLocObj != null)
            {
                // New data available, CLocObj (CurrentLocationObject)
                rs.LocMod = App.geoLoc.CLocObj;
            }

            return MqttHandler.PublishMessage(JsonConvert.SerializeObject(rs), topic);
        }
        else
        {
            // Default - no GPS flag set
            return MqttHandler.PublishMessage(JsonConvert.SerializeObject(requestStatus), topic);
        }
    }

    /// <summary>
    /// Check on persisted bookings and transmit booking information still containing state Created.
    /// </summary>
    public void TransmitOutstandingMessages()
    {
        TimeDatabase tdb = new TimeDatabase();
        List<BookingModel> dboBookings = Task.Run(async () => await tdb.GetTimeBookings()).Result;
        if (dboBookings.Count > 0)
        {
            var bookingsToTransmit = string.Empty;

            foreach (var booking in dboBookings)
            {
                if (booking.State.Equals(BookingState.Created))
                {
                    // Check if AbsentId is 0 (NONE) and correct according to functional spec
                    if (booking.AbsentReasonId.Equals(0))
                    {
                        booking.AbsentReasonId = -1;
                    }

                    booking.DeviceID = App.identity.UniqueAppId;
                    bookingsToTransmit += JsonConvert.SerializeObject(booking) + ",";
                }
            }

            if (bookingsToTransmit.Length.Equals(0))
            {
                return;
            }

            bookingsToTransmit = bookingsToTransmit.Remove(bookingsToTransmit.Length - 1);

            var message = "{\"MobileBookings\":[" + bookingsToTransmit + "]}";

            var topic = $"time/clock/{App.identity.CustomerId}";

            MqttHandler.PublishMessage(message, topic);
        }
    }
}
