using zendavio.time.Data;
using zendavio.time.Models;
using Newtonsoft.Json.Linq;
using Task = System.Threading.Tasks.Task;

namespace zendavio.time.Mqtt.Actions;

public class IdentAction
{
    private static Guid DeviceId { get; set; }
    private static bool Verified { get; set; }
    private static string Name { get; set; }
    private static int CustomerId { get; set; }
    private static string EmployeeAvatar { get; set; }
    private static string Initials { get; set; }

    internal static void IdentReplyReceived(Message m)
    {
        if (m.JMessage != null)
        {
            ParseData(m);
            SaveDataAsync().Wait();
        }
    }

    private static async Task SaveDataAsync()
    {
        TimeDatabase tdb = new TimeDatabase();
        List<IdentifyModel> identifications = await tdb.GetIdentifyData();

        foreach (IdentifyModel identification in identifications)
        {
            if (identification.UniqueAppId.Equals(DeviceId))
            {
                if (!Verified) { await tdb.ClearDBTables(); }
                App.identity.CustomerId = CustomerId;
                App.identity.Name = Name;
                App.identity.EmployeeAvatar = EmployeeAvatar;
                App.identity.Initials = Initials;
                App.identity.Verified = Verified;
                await tdb.SaveIdentify(App.identity);
            }
        }
    }

    private static void ParseData(Message m)
    {
        var message = m.JMessage;

        DeviceId = message["DeviceId"] != null ? message["DeviceId"].ToObject<Guid>() : Guid.Empty;
        Verified = message["Verified"] != null ? message["Verified"].ToObject<bool>() : false;
        Name = message["Name"] != null ? message["Name"].ToString() : string.Empty;
        CustomerId = message["CustomerId"] != null ? message["CustomerId"].ToObject<int>() : 0;
        EmployeeAvatar = message["EmployeeAvatar"] != null ? message["EmployeeAvatar"].ToString() : string.Empty;
        Initials = message["Initials"] != null ? message["Initials"].ToString() : string.Empty;
    }
}
