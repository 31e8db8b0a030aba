using zendavio.time.Mqtt.Actions;
using Thread = System.Threading.Thread;

namespace zendavio.time.Mqtt;

public class MessageReceiver
{
    public void ReceiveMqttMessage(string message, string topic, string deviceID)
    {
        Message receivedMsg = new Message(message, topic, deviceID);

        switch (receivedMsg.Topic.Split('/')[1])
        {
            case "clock":
                ClockAckAction.ClockAckReceived(receivedMsg);
                break;

            case "statusRequest":
                StatusAction.StatusReceived(receivedMsg);
                break;

            case "config":
                ConfigAction.ConfigReceived(receivedMsg);
                break;

            case "ident":
                IdentAction.IdentReplyReceived(receivedMsg);
                break;

            case "ping":
                PingAction.ReplyToPing(receivedMsg);
                break;

            case "saldo":
                SaldoAction.SaldoInfoReceived(receivedMsg);
                break;

            case "backend":
                BackendStatusAction.StatusReceived(receivedMsg);
                break;

            default:
                break;
        }
    }
}
