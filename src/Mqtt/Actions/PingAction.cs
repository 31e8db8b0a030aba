using Microsoft.Maui.Controls;

namespace zendavio.time.Mqtt.Actions;

public class PingAction
{
    internal static void ReplyToPing(Message m)
    {
        string firebaseId = "FID-not applicable";

        var deviceId = m.DeviceId;
        var version = "DEVELOPER";
        var type = "ZENDAVIO-Time";

        DependencyService.Get<MqttInstance>().PublishPingReply(deviceId, firebaseId, version, type);
    }
}
