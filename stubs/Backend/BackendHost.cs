// Stand-in for the time backend and its broker (MQTTnet.Server), not the real thing.
using System.Net;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend;

public sealed class BackendHost : IAsyncDisposable
{
    public const int Port = 8854;
    private const string Self = "backend";
    private const int Begin = 0, End = 1, ProjectStart = 2, ProjectEnd = 3, Acknowledged = 2;

    private readonly TextWriter log;
    private readonly List<Employee> employees;
    private readonly Dictionary<string, Employee> devices = new();
    private readonly HashSet<string> revoked = new();
    private readonly HashSet<string> received = new();
    private readonly List<Booking> bookings = new();
    private readonly SemaphoreSlim gate = new(1, 1);
    private MqttServer server;
    private string statePath;
    private int lastId;

    private BackendHost(TextWriter log, List<Employee> employees)
    {
        this.log = TextWriter.Synchronized(log);
        this.employees = employees;
    }

    /// <summary>SHA-256 fingerprint of the broker certificate, uppercase hex without separators.</summary>
    public string Fingerprint { get; private set; }

    /// <summary>Starts the broker on 127.0.0.1:8854 with the certificates in <paramref name="folder"/> (made there on first start).</summary>
    public static async Task<BackendHost> StartAsync(string folder, TextWriter log)
    {
        var data = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "employees.json"));
        var host = new BackendHost(log, JsonConvert.DeserializeObject<List<Employee>>(data));
        host.Load(Path.Combine(folder, "state.json"));
        var (broker, ca) = Certificates.LoadOrCreate(folder);
        host.Fingerprint = broker.GetCertHashString(System.Security.Cryptography.HashAlgorithmName.SHA256);
        var options = new MqttServerOptionsBuilder()
            .WithoutDefaultEndpoint()
            .WithEncryptedEndpoint()
            .WithEncryptedEndpointBoundIPAddress(IPAddress.Loopback)
            .WithEncryptedEndpointBoundIPV6Address(IPAddress.IPv6Loopback)
            .WithEncryptedEndpointPort(Port)
            .WithEncryptionCertificate(broker)
            .WithClientCertificate((_, certificate, _, _) => Certificates.IsSignedBy(certificate, ca), false)
            .Build();
        host.server = new MqttServerFactory().CreateMqttServer(options);
        host.server.ValidatingConnectionAsync += host.OnConnecting;
        host.server.InterceptingPublishAsync += host.OnPublish;
        await host.server.StartAsync();
        foreach (var customerId in host.employees.Select(e => e.CustomerId).Distinct())
            await host.SetBackendStatusAsync(customerId, "Online");
        return host;
    }

    /// <summary>Publishes <c>time/backend/{customerId}</c> <c>{"Status": status}</c>, retained.</summary>
    public Task SetBackendStatusAsync(int customerId, string status) =>
        Locked(() => Send($"time/backend/{customerId}", new { Status = status }, true));

    /// <summary>Revokes the token and sends Verified:false to the devices bound to it.</summary>
    public Task RevokeAsync(string token) => Locked(async () =>
    {
        token = token.ToLowerInvariant();
        revoked.Add(token);
        foreach (var device in devices.Where(d => d.Value.Token == token).Select(d => d.Key).ToList())
        {
            devices.Remove(device);
            await SendIdent(device, null);
        }
    });

    /// <summary>Closes every client's connection, as a lost network does.</summary>
    public Task DropConnectionsAsync() => Locked(async () =>
    {
        foreach (var client in await server.GetClientsAsync())
            await client.DisconnectAsync();
    });

    /// <summary>Publishes a ping on <c>analytics/ping/</c>.</summary>
    public Task PingAsync() => Locked(() => Send("analytics/ping/", new { }));

    public async ValueTask DisposeAsync()
    {
        await server.StopAsync();
        server.Dispose();
    }

    private Task OnConnecting(ValidatingConnectionEventArgs e)
    {
        if (e.UserName != "mqttuser" || e.Password != "<MQTT_PASSWORD>")
        {
            e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
            log.WriteLine($"REFUSED {e.ClientId}: bad user name or password");
        }
        return Task.CompletedTask;
    }

    private Task OnPublish(InterceptingPublishEventArgs e)
    {
        if (e.ClientId == Self)
            return Task.CompletedTask;
        var topic = e.ApplicationMessage.Topic;
        var payload = e.ApplicationMessage.ConvertPayloadToString();
        return Locked(async () =>
        {
            log.WriteLine($"IN  {topic} {OneLine(payload)}");
            var parts = topic.Split('/');
            if (parts.Length != 3 || parts[0] != "time")
                return;
            var message = JObject.Parse(payload);
            switch (parts[1])
            {
                case "ident": await Ident(message, parts[2]); break;
                case "statusRequest": await Status(message); break;
                case "clock": await Clock(message); break;
            }
        });
    }

    private async Task Ident(JObject message, string topicToken)
    {
        var device = (string)message["DeviceId"];
        var token = ((string)message["Token"] ?? topicToken).ToLowerInvariant();
        var employee = revoked.Contains(token) ? null : employees.FirstOrDefault(e => e.Token == token);
        await SendIdent(device, employee);
        if (employee == null)
        {
            devices.Remove(device);
            return;
        }
        devices[device] = employee;
        await Send($"time/config/{device}", new
        {
            employee.HasBDE, employee.GPSAcquisition, employee.AbsentReasons, employee.AttendanceReasons,
            employee.Favorites, employee.CostCenters, employee.Orders
        });
        await SendStatus(device, employee);
        await SendSaldo(device, employee);
    }

    private async Task Status(JObject message)
    {
        var device = (string)message["DeviceId"];
        if (!Bound(device, out var employee))
            return;
        if ((string)message["Status"] == "Toggle")
        {
            if (employee.GPSAcquisition)
                log.WriteLine($"    LocMod: {message["LocMod"]?.ToString(Formatting.None) ?? "(none)"}");
            var type = Latest(employee, Begin, End)?.Type == Begin ? End : Begin;
            Record(employee, device, DateTime.Now, type, (int?)message["ReasonId"] ?? 0, null);
        }
        await SendStatus(device, employee);
        await Send($"time/clock/{device}", new { BookingsOfToday = Today(employee) });
        await SendSaldo(device, employee);
    }

    private async Task Clock(JObject message)
    {
        if (message["MobileBookings"] is not JArray mobile || mobile.Count == 0)
            return;
        var device = (string)mobile[0]["DeviceID"];
        if (!Bound(device, out var employee))
            return;
        foreach (var b in mobile)
        {
            if (received.Add($"{device}/{b["ID"]}"))
                Record(employee, device, (DateTime)b["TimeStamp"], (int)b["Type"], (int?)b["AbsentReasonId"] ?? 0, (string)b["ProjectDetails"]);
        }
        var receipts = mobile.Select(b => new { ID = (int)b["ID"] });
        await Send($"time/clock/{device}", new { BookingReceipts = receipts, BookingsOfToday = Today(employee) });
        await SendStatus(device, employee);
        await SendSaldo(device, employee);
    }

    private bool Bound(string device, out Employee employee)
    {
        if (device != null && devices.TryGetValue(device, out employee))
            return true;
        log.WriteLine($"    device {device} is not registered: ignored");
        employee = null;
        return false;
    }

    private void Record(Employee employee, string device, DateTime time, int type, int reasonId, string details) =>
        bookings.Add(new Booking
        {
            ID = ++lastId, TimeStamp = time, Type = type, State = Acknowledged, AbsentReasonId = reasonId,
            DeviceID = device, ProjectDetails = details, Token = employee.Token
        });

    private List<Booking> Today(Employee employee) =>
        bookings.Where(b => b.Token == employee.Token && b.TimeStamp.Date == DateTime.Today).OrderBy(b => b.TimeStamp).ToList();

    private Booking Latest(Employee employee, int type1, int type2) =>
        bookings.Where(b => b.Token == employee.Token && (b.Type == type1 || b.Type == type2)).OrderBy(b => b.TimeStamp).LastOrDefault();

    private Task SendIdent(string device, Employee e) => Send($"time/ident/{device}", new
    {
        DeviceId = device, Verified = e != null, Name = e?.Name ?? "", CustomerId = e?.CustomerId ?? 0,
        Initials = e?.Initials ?? "", EmployeeAvatar = e?.EmployeeAvatar ?? ""
    });

    private Task SendStatus(string device, Employee employee)
    {
        var last = Latest(employee, Begin, End);
        var status = last?.Type == Begin ? "ClockedIn" : "ClockedOut";
        return Send($"time/statusRequest/{device}", new { DeviceId = device, Status = status, ReasonId = last?.AbsentReasonId ?? 0 });
    }

    // Worked minutes of today's Begin/End pairs (an open pair counts until now), against the daily target.
    private Task SendSaldo(string device, Employee employee)
    {
        double worked = 0;
        DateTime? begin = null;
        foreach (var b in Today(employee).Where(b => b.Type == Begin || b.Type == End))
        {
            if (b.Type == Begin)
                begin ??= b.TimeStamp;
            else if (begin != null)
            {
                worked += (b.TimeStamp - begin.Value).TotalMinutes;
                begin = null;
            }
        }
        if (begin != null)
            worked += (DateTime.Now - begin.Value).TotalMinutes;
        var sum = (int)worked;
        var saldo = sum - Minutes(employee.DailyTarget);
        var figures = new Dictionary<string, string>
        {
            ["Sum"] = Hours(sum), ["Saldo"] = Hours(saldo), ["OnlineSaldo"] = Hours(Minutes(employee.CarriedOverBalance) + saldo)
        };
        var message = new JObject();
        if (employee.SaldoInfoDic == null)
            foreach (var f in figures)
                message[f.Key] = f.Value;
        else
            message["SaldoInfoDic"] = new JObject(employee.SaldoInfoDic.Properties().Take(3).Select(p => new JProperty(p.Name, figures[(string)p.Value])));
        var task = Latest(employee, ProjectStart, ProjectEnd);
        var details = task?.Type == ProjectStart && task.ProjectDetails != null ? JObject.Parse(task.ProjectDetails) : null;
        message["Order"] = (string)details?["OrderTitel"];
        message["CostCenter"] = (string)details?["CostCenterTitel"];
        message["Time"] = DateTime.Now.ToString("HH:mm:ss");
        return Send($"time/saldo/{device}", message);
    }

    private static int Minutes(string hours)
    {
        var parts = hours.TrimStart('-').Split(':');
        var minutes = int.Parse(parts[0]) * 60 + int.Parse(parts[1]);
        return hours.StartsWith('-') ? -minutes : minutes;
    }

    private static string Hours(int minutes) => $"{(minutes < 0 ? "-" : "")}{Math.Abs(minutes) / 60}:{Math.Abs(minutes) % 60:00}";

    private Task Send(string topic, object payload, bool retain = false)
    {
        var json = JsonConvert.SerializeObject(payload);
        log.WriteLine($"OUT {topic} {json}");
        var message = new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(json)
            .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.ExactlyOnce).WithRetainFlag(retain).Build();
        return server.InjectApplicationMessage(new InjectedMqttApplicationMessage(message) { SenderClientId = Self });
    }

    // One thing at a time: messages from all clients and the typed commands share the state.
    private async Task Locked(Func<Task> work)
    {
        await gate.WaitAsync();
        try
        {
            await work();
            File.WriteAllText(statePath, JsonConvert.SerializeObject(new
            {
                Devices = devices.ToDictionary(d => d.Key, d => d.Value.Token), Revoked = revoked, Received = received, Bookings = bookings
            }));
        }
        catch (Exception e)
        {
            log.WriteLine($"    failed: {e.Message}");
        }
        finally
        {
            gate.Release();
        }
    }

    // Registered devices, revoked tokens and bookings outlive a restart, as the app's registration does.
    private void Load(string path)
    {
        statePath = path;
        if (!File.Exists(path))
            return;
        var state = JObject.Parse(File.ReadAllText(path));
        foreach (var device in (JObject)state["Devices"])
            devices[device.Key] = employees.First(e => e.Token == (string)device.Value);
        revoked.UnionWith(state["Revoked"].ToObject<string[]>());
        received.UnionWith(state["Received"].ToObject<string[]>());
        bookings.AddRange(state["Bookings"].ToObject<List<Booking>>());
        lastId = bookings.Select(b => b.ID).DefaultIfEmpty().Max();
    }

    private static string OneLine(string payload)
    {
        try
        {
            return JToken.Parse(payload).ToString(Formatting.None);
        }
        catch (JsonException)
        {
            return payload.ReplaceLineEndings(" ");
        }
    }

    private sealed class Employee
    {
        public string Token { get; set; }
        public string Name { get; set; }
        public string Initials { get; set; }
        public int CustomerId { get; set; }
        public bool HasBDE { get; set; }
        public bool GPSAcquisition { get; set; }
        public string DailyTarget { get; set; }
        public string CarriedOverBalance { get; set; }
        public JObject SaldoInfoDic { get; set; } // title -> "Sum" | "Saldo" | "OnlineSaldo"; null: send the three figures
        public string EmployeeAvatar { get; set; }
        public JArray AbsentReasons { get; set; }
        public JArray AttendanceReasons { get; set; }
        public JArray Favorites { get; set; }
        public JArray CostCenters { get; set; }
        public JArray Orders { get; set; }
    }

    private sealed class Booking
    {
        public int ID { get; set; }
        public DateTime TimeStamp { get; set; }
        public int Type { get; set; }
        public int State { get; set; }
        public int AbsentReasonId { get; set; }
        public string DeviceID { get; set; }
        public string ProjectDetails { get; set; }
        public string Token { get; set; }
    }
}
