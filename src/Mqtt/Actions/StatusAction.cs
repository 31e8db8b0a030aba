using zendavio.time.Models;

namespace zendavio.time.Mqtt.Actions;

public class StatusAction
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
        if(App.requestStatus == null)
        {
            App.requestStatus = new RequestStatus(App.identity.UniqueAppId, "?");
        }
        
        RequestStatus reqstatus;

        try
        {
            reqstatus = m.JMessage.ToObject<RequestStatus>();
        }
        catch
        {
            reqstatus = new RequestStatus(App.identity.UniqueAppId, "?");
        }

        App.requestStatus.ReasonId = reqstatus.ReasonId;
        App.requestStatus.DeviceId = reqstatus.DeviceId;
        App.requestStatus.Status = reqstatus.Status;
    }
}
