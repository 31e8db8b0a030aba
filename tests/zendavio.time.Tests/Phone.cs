using System.Runtime.CompilerServices;
using System.Text;
using Backend;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Xunit;
using zendavio.time.Mqtt;
using zendavio.time.ViewModels;
using zendavio.time.Views;

namespace zendavio.time.Tests;

[CollectionDefinition("phone")]
public class PhoneCollection : ICollectionFixture<Phone> { }

/// <summary>The app started as the device starts it, on the MAUI stand-in, against the backend stand-in on loopback.</summary>
public sealed class Phone : IAsyncLifetime
{
    readonly string folder = Directory.CreateTempSubdirectory("zendavio-time-tests").FullName;
    string registered;

    public BackendHost Backend { get; private set; }
    public BackendLog Log { get; } = new();
    public Application App { get; private set; }
    public Page FirstPage { get; private set; }

    public static Page CurrentPage => Shell.Current?.CurrentPage;
    public static MqttInstance Connection => DependencyService.Get<MqttInstance>();
    public static bool Connected => Connection.MqttHandler.MqttClientConnectionState == Handler.MqttClientConnectionStateEnum.Connected;

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("MAUI_APP_DATA_DIR", Path.Combine(folder, "app"));
        Environment.SetEnvironmentVariable("MAUI_APP_PACKAGE_DIR", Path.Combine(folder, "backend"));
        Environment.SetEnvironmentVariable("MAUI_LOCATION", "49.01,8.4");
        Environment.SetEnvironmentVariable("ZENDAVIO_BROKER", "127.0.0.1");
        await StartBackend();
        Environment.SetEnvironmentVariable("ZENDAVIO_BROKER_FINGERPRINT", Backend.Fingerprint);
        await OnMain(() =>
        {
            App = MauiProgram.CreateMauiApp().CreateApplication();
            App.SendStart();
        });
        await WaitFor(() => CurrentPage is IdentifyPage);
        FirstPage = CurrentPage;
    }

    public async Task DisposeAsync()
    {
        await Backend.DisposeAsync();
        Directory.Delete(folder, true);
    }

    public async Task StartBackend() => Backend = await BackendHost.StartAsync(Path.Combine(folder, "backend"), Log);

    public static Task OnMain(Action action) => MainThread.InvokeOnMainThreadAsync(action);

    public static T ViewModel<T>() => (T)CurrentPage.BindingContext;

    public static async Task WaitFor(Func<bool> condition, int seconds = 15, [CallerArgumentExpression("condition")] string what = "")
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!Holds(condition))
        {
            Assert.True(DateTime.Now < end, $"waited {seconds} s for {what}; page {CurrentPage?.GetType().Name}, alert {Alert.Current?.Title}, "
                + $"verified {zendavio.time.App.identity?.Verified}, connection {Connection.MqttHandler.MqttClientConnectionState}");
            await Task.Delay(50);
        }
    }

    static bool Holds(Func<bool> condition)
    {
        try
        {
            return condition();
        }
        catch (InvalidOperationException)
        {
            return false; // a collection changed while it was read
        }
    }

    public static async Task<Alert> AlertShown(string title)
    {
        await WaitFor(() => Alert.Current?.Title == title);
        return Alert.Current;
    }

    public static async Task GoTo(string route)
    {
        await OnMain(() => Shell.Current.GoToAsync(route));
        await WaitFor(() => CurrentPage.GetType().Name == route.TrimStart('/'));
    }

    /// <summary>No alert or popup open, the backend up and the app connected to it.</summary>
    public async Task Settled()
    {
        await Task.Delay(300);
        while (Alert.Current is { } alert)
        {
            alert.Answer(false);
            await Task.Delay(100);
        }
        Popup.Current?.Close();
        if (!Connected)
        {
            await OnMain(Connection.Start);
            await WaitFor(() => Connected);
        }
    }

    /// <summary>Registers the device for the employee with that token, withdrawing another registration first; ends on the time page.</summary>
    public async Task RegisteredAs(string token)
    {
        await Settled();
        if (registered == token && zendavio.time.App.identity.Verified)
        {
            await GoTo("//TimePage");
            return;
        }
        await Unregistered();
        var identify = ViewModel<IdentifyViewModel>();
        await OnMain(() =>
        {
            identify.Token = token;
            identify.SendToken.Execute(null);
        });
        (await AlertShown("Erfolgreich")).Answer(true);
        await WaitFor(() => CurrentPage is TimePage && zendavio.time.App.requestStatus.Status != "?");
        registered = token;
        await Settled();
    }

    /// <summary>Withdraws the registration as the backend does, without revoking the token for good.</summary>
    public async Task Unregistered()
    {
        if (zendavio.time.App.identity.Verified)
        {
            var device = zendavio.time.App.identity.UniqueAppId;
            new MessageReceiver().ReceiveMqttMessage($"{{\"DeviceId\":\"{device}\",\"Verified\":false}}", $"time/ident/{device}", device.ToString());
            await WaitFor(() => CurrentPage is IdentifyPage && !zendavio.time.App.identity.Verified);
            registered = null;
            await Settled();
        }
    }
}

/// <summary>What the backend printed, readable while it writes.</summary>
public sealed class BackendLog : TextWriter
{
    readonly StringBuilder text = new();

    public override Encoding Encoding => Encoding.UTF8;

    public override void Write(char value)
    {
        lock (text)
        {
            text.Append(value);
        }
    }

    public override void Write(string value)
    {
        lock (text)
        {
            text.Append(value);
        }
    }

    public bool Contains(string part)
    {
        lock (text)
        {
            return text.ToString().Contains(part);
        }
    }
}
