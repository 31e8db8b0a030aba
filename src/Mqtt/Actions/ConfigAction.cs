using zendavio.time.Data;
using zendavio.time.Models;
using Newtonsoft.Json.Linq;
using Task = System.Threading.Tasks.Task;

namespace zendavio.time.Mqtt.Actions;

public class ConfigAction
{
    private static List<TaskModel> Tasks { get; set; }
    private static List<CostCenterModel> CostCenters { get; set; }
    private static List<ReasonModel> Reasons { get; set; }
    private static List<OrderModel> Orders { get; set; }
    private static ConfigModel Config { get; set; }

    private static bool parserSuccessFavorites;
    private static bool parserSuccessCostCenters;
    private static bool parserSuccessOrders;
    private static bool parserSuccessReasons;
    private static bool parserSuccessConfig;

    internal static void ConfigReceived(Message m)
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

        if (parserSuccessFavorites)
            await tdb.SaveFavoriteTasks(Tasks);
        if (parserSuccessCostCenters)
            await tdb.SaveCostCenters(CostCenters);
        if (parserSuccessReasons)
            await tdb.SaveReasons(Reasons);
        if (parserSuccessConfig)
            await tdb.SaveConfiguration(Config);
        if (parserSuccessOrders)
            await tdb.SaveOrders(Orders);
    }

    private static void ParseData(Message m)
    {
        parserSuccessFavorites = true;
        parserSuccessCostCenters = true;
        parserSuccessReasons = true;
        parserSuccessOrders = true;
        parserSuccessConfig = true;

        Tasks = new List<TaskModel>();
        CostCenters = new List<CostCenterModel>();
        Orders = new List<OrderModel>();
        Reasons = new List<ReasonModel>();
        Config = new ConfigModel();

        try
        {
            Config.HasBDE = m.JMessage["HasBDE"] != null ? Convert.ToBoolean(m.JMessage["HasBDE"].ToString()) : false;
            Config.GPSAcquisition = m.JMessage["GPSAcquisition"] != null ? Convert.ToBoolean(m.JMessage["GPSAcquisition"].ToString()) : false;
            Config.LastUpdate = DateTime.Now;
            if (App.config == null)
            {
                App.config = Config;
            }
            else
            {
                App.config.HasBDE = Config.HasBDE;
                App.config.GPSAcquisition = Config.GPSAcquisition;
                App.config.LastUpdate = Config.LastUpdate;
            }
        }
        catch
        {
            parserSuccessConfig = false;
        }

        try
        {
            if (m.JMessage["AbsentReasons"] != null)
            {
                foreach (JToken rawAbsentReason in m.JMessage["AbsentReasons"])
                {
                    ReasonModel r = rawAbsentReason.ToObject<ReasonModel>();
                    r.IsAbsentReason = true;
                    Reasons.Add(r);
                }
            }

            if (m.JMessage["AttendanceReasons"] != null)
            {

                foreach (JToken rawAttendanceReason in m.JMessage["AttendanceReasons"])
                {
                    ReasonModel r = rawAttendanceReason.ToObject<ReasonModel>();
                    r.IsAbsentReason = false;

                    Reasons.Add(r);
                }
            }
        }
        catch
        {
            parserSuccessReasons = false;
        }

        try
        {
            if (m.JMessage["Favorites"] != null)
            {
                foreach (JToken rawTask in m.JMessage["Favorites"])
                {
                    TaskModel t = rawTask.ToObject<TaskModel>();
                    t.Status = TaskModelStatus.Inactive;
                    t.Type = TaskModelType.Favorite;
                    Tasks.Add(t);
                }
            }
        }
        catch
        {
            parserSuccessFavorites = false;
        }

        try
        {
            if (m.JMessage["CostCenters"] != null)
            {
                foreach (JToken rawCostCenter in m.JMessage["CostCenters"])
                {
                    CostCenterModel c = rawCostCenter.ToObject<CostCenterModel>();
                    CostCenters.Add(c);
                }
            }
        }
        catch
        {
            parserSuccessCostCenters = false;
        }

        try
        {
            if (m.JMessage["Orders"] != null)
            {
                foreach (JToken rawOrder in m.JMessage["Orders"])
                {
                    OrderModel o = rawOrder.ToObject<OrderModel>();
                    Orders.Add(o);
                }
            }
        }
        catch
        {
            parserSuccessOrders = false;
        }
    }
}
