using zendavio.time.Models;

namespace zendavio.time.Mqtt.Actions;

internal class BackendStatusAction
{
    internal static void StatusReceived(Message m)
    {
        if (m.JMessage != null)
        {
            ParseData(m);
        }
    }

    private static void ParseData(Message m)
    {
        if(App.backendStatus == null)
        {
            App.backendStatus = new BackendStatusModel("Unknown");
        }

        BackendStatusModel backStat;
        try
        {
            backStat = m.JMessage.ToObject<BackendStatusModel>();
        }
        catch
        {
            backStat = new BackendStatusModel("Unknown");
        }

        if (App.backendStatus.Status.Equals(backStat.Status))
        {
            return;
        }
        App.backendStatus.Status = backStat.Status;
    }
}
