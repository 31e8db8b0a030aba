// Stand-in for .NET MAUI Essentials and hosting: main thread, files, version, location, services, app builder.
using System.Collections.Concurrent;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.ApplicationModel
{
    /// <summary>The UI thread: one thread that runs queued actions in order.</summary>
    public static class MainThread
    {
        static readonly BlockingCollection<Action> queue = new();
        static readonly Thread thread = new(Run) { IsBackground = true, Name = "main" };

        static MainThread() => thread.Start();

        public static bool IsMainThread => Thread.CurrentThread == thread;

        static void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
            }
        }

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }
            queue.Add(action);
        }

        public static Task InvokeOnMainThreadAsync(Action action) => InvokeOnMainThreadAsync(() =>
        {
            action();
            return Task.CompletedTask;
        });

        public static Task InvokeOnMainThreadAsync(Func<Task> action)
        {
            var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            queue.Add(async () =>
            {
                try
                {
                    await action();
                    done.SetResult();
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        sealed class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state) => queue.Add(() => callback(state));
        }
    }

    public static class VersionTracking
    {
        static Version Version => Application.Current?.GetType().Assembly.GetName().Version ?? new Version(1, 0);

        public static string CurrentVersion => Version.ToString(3);
        public static string CurrentBuild => Version.Revision.ToString();
    }
}

namespace Microsoft.Maui.Storage
{
    /// <summary>MAUI_APP_DATA_DIR and MAUI_APP_PACKAGE_DIR say where the app's data and package files are.</summary>
    public static class FileSystem
    {
        public static string AppDataDirectory => Directory.CreateDirectory(
            Environment.GetEnvironmentVariable("MAUI_APP_DATA_DIR") ?? Path.Combine(AppContext.BaseDirectory, "appdata")).FullName;

        public static Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(
            Path.Combine(Environment.GetEnvironmentVariable("MAUI_APP_PACKAGE_DIR") ?? AppContext.BaseDirectory, filename)));
    }
}

namespace Microsoft.Maui.Devices.Sensors
{
    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Accuracy { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    /// <summary>The device's position is MAUI_LOCATION ("lat,lon"); unset, there is none.</summary>
    public static class Geolocation
    {
        public static Task<Location> GetLocationAsync() => Task.FromResult(Read());

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Read());

        static Location Read()
        {
            var position = Environment.GetEnvironmentVariable("MAUI_LOCATION")?.Split(',');
            return position?.Length == 2
                ? new Location { Latitude = double.Parse(position[0], CultureInfo.InvariantCulture), Longitude = double.Parse(position[1], CultureInfo.InvariantCulture), Timestamp = DateTimeOffset.Now }
                : null;
        }
    }
}

namespace Microsoft.Maui.Controls
{
    /// <summary>One instance per registered type.</summary>
    public static class DependencyService
    {
        static readonly Dictionary<Type, object> services = new();

        public static void Register<T>() where T : class, new()
        {
            lock (services)
            {
                services.TryAdd(typeof(T), null);
            }
        }

        public static T Get<T>() where T : class
        {
            lock (services)
            {
                if (!services.TryGetValue(typeof(T), out var service))
                {
                    return null;
                }
                return (T)(services[typeof(T)] = service ?? Activator.CreateInstance<T>());
            }
        }
    }
}

namespace Microsoft.Maui.Hosting
{
    public sealed class MauiAppBuilder
    {
        internal Func<Application> CreateApplication;

        public MauiApp Build() => new(CreateApplication);
    }

    public sealed class MauiApp
    {
        readonly Func<Application> createApplication;

        internal MauiApp(Func<Application> createApplication) => this.createApplication = createApplication;

        public static MauiAppBuilder CreateBuilder() => new();

        /// <summary>What the platform host does with the built app: it makes the Application.</summary>
        public Application CreateApplication() => createApplication();
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static Microsoft.Maui.Hosting.MauiAppBuilder UseMauiApp<TApp>(this Microsoft.Maui.Hosting.MauiAppBuilder builder) where TApp : Application, new()
        {
            builder.CreateApplication = () => new TApp();
            return builder;
        }
    }
}
