// Stand-in for .NET MAUI: application, pages, Shell navigation and alerts, driven by the device stand-in.
using System.Text.RegularExpressions;
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui.Controls;

[AttributeUsage(AttributeTargets.Class)]
public sealed class ContentPropertyAttribute : Attribute
{
    public ContentPropertyAttribute(string name) => Name = name;
    public string Name { get; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class QueryPropertyAttribute : Attribute
{
    public QueryPropertyAttribute(string name, string queryId) => (Name, QueryId) = (name, queryId);
    public string Name { get; }
    public string QueryId { get; }
}

[ContentProperty(nameof(Setters))]
public class Style
{
    public string TargetType { get; set; }
    public Style BasedOn { get; set; }
    public IList<Setter> Setters { get; } = new List<Setter>();
}

[ContentProperty(nameof(Value))]
public class Setter
{
    public string Property { get; set; }
    public object Value { get; set; }
}

/// <summary>An alert shown by DisplayAlert until the user answers it.</summary>
public sealed class Alert
{
    static readonly List<Alert> open = new();
    readonly TaskCompletionSource<bool> answer = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public string Title { get; private init; }
    public string Message { get; private init; }
    public string Accept { get; private init; }
    public string Cancel { get; private init; }

    /// <summary>The alert in front, or null.</summary>
    public static Alert Current
    {
        get { lock (open) { return open.FirstOrDefault(); } }
    }

    internal static Task<bool> Show(string title, string message, string accept, string cancel)
    {
        var alert = new Alert { Title = title, Message = message, Accept = accept, Cancel = cancel };
        lock (open)
        {
            open.Add(alert);
        }
        return alert.answer.Task;
    }

    public void Answer(bool accepted)
    {
        lock (open)
        {
            open.Remove(this);
        }
        answer.TrySetResult(accepted);
    }
}

public class Application : Element
{
    public Application() => Current = this;

    public static Application Current { get; private set; }
    public Page MainPage { get; set; }
    public ResourceDictionary Resources { get; set; } = new();

    protected virtual void OnStart() { }
    protected virtual void OnSleep() { }
    protected virtual void OnResume() { }

    /// <summary>The host shows the main page, then starts the app.</summary>
    public void SendStart()
    {
        (MainPage as Shell)?.ShowFirstItem();
        OnStart();
    }

    public void SendSleep() => OnSleep();
    public void SendResume() => OnResume();
}

public class Page : VisualElement
{
    public string Title { get => Get<string>(); set => Set(value); }

    protected virtual void OnAppearing() { }
    protected virtual void OnDisappearing() { }

    public void SendAppearing() => OnAppearing();
    public void SendDisappearing() => OnDisappearing();

    public Task DisplayAlert(string title, string message, string cancel) => Alert.Show(title, message, null, cancel);

    public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) => Alert.Show(title, message, accept, cancel);
}

[ContentProperty(nameof(Content))]
public class ContentPage : Page
{
    public View Content { get => Get<View>(); set => Set(value); }

    public override IEnumerable<BindableObject> LogicalChildren => Content == null ? base.LogicalChildren : new[] { Content };
}

public class BaseShellItem : Element
{
    public string Title { get; set; }
    public ImageSource Icon { get; set; }
    public string Route { get; set; }
    public bool IsEnabled { get => Get(true); set => Set(value); }
    public bool IsVisible { get => Get(true); set => Set(value); }
}

public class ShellContent : BaseShellItem
{
    Page page;

    public DataTemplate ContentTemplate { get; set; }

    /// <summary>The page, made from the template on first use.</summary>
    public Page Page => page ??= (Page)ContentTemplate.CreateContent();
}

[ContentProperty(nameof(Items))]
public class ShellSection : BaseShellItem
{
    public ShellSection() => Items = new ElementList<ShellContent>(this);
    public IList<ShellContent> Items { get; }
}

public class Tab : ShellSection { }

[ContentProperty(nameof(Items))]
public class ShellItem : BaseShellItem
{
    public ShellItem() => Items = new ElementList<BaseShellItem>(this);

    /// <summary>Tabs, or a ShellContent standing for its own implicit tab.</summary>
    public IList<BaseShellItem> Items { get; }
}

public class TabBar : ShellItem { }

public static class Routing
{
    internal static readonly Dictionary<string, Type> Routes = new();

    public static void RegisterRoute(string route, Type type)
    {
        lock (Routes)
        {
            Routes[route] = type;
        }
    }
}

[ContentProperty(nameof(Items))]
public class Shell : Page
{
    readonly List<Page> stack = new();
    ShellContent currentContent;

    public Shell() => Items = new ElementList<ShellItem>(this);

    public static Shell Current => Application.Current?.MainPage as Shell;

    public IList<ShellItem> Items { get; }
    public ShellItem CurrentItem { get; private set; }
    public BaseShellItem CurrentTab { get; private set; }

    public Page CurrentPage
    {
        get { lock (stack) { return stack.Count > 0 ? stack[^1] : currentContent?.Page; } }
    }

    public static void SetNavBarIsVisible(BindableObject page, bool visible) =>
        page.SetValue(BindableProperty.Named("Shell.NavBarIsVisible"), visible);

    internal void ShowFirstItem()
    {
        if (CurrentItem == null)
        {
            GoToAsync("//" + Contents(Items[0].Items[0]).First().Route);
        }
    }

    static IEnumerable<ShellContent> Contents(BaseShellItem tab) => tab as ShellSection is { } section ? section.Items : new[] { (ShellContent)tab };

    /// <summary>Navigates, as on a phone only from the main thread: "//Route" switches to a ShellContent,
    /// "Route?key=value" pushes a registered page, ".." pops.</summary>
    public Task GoToAsync(string state)
    {
        if (!MainThread.IsMainThread)
        {
            return Task.FromException(new InvalidOperationException("Shell navigation off the main thread"));
        }
        Navigate(state);
        return Task.CompletedTask;
    }

    void Navigate(string state)
    {
        var before = CurrentPage;
        if (state.StartsWith("//"))
        {
            var route = state[2..];
            var (item, tab) = Items.SelectMany(i => i.Items.Select(t => (i, t)))
                .First(pair => Contents(pair.t).Any(c => c.Route == route));
            lock (stack)
            {
                stack.Clear();
            }
            (CurrentItem, CurrentTab, currentContent) = (item, tab, Contents(tab).First(c => c.Route == route));
        }
        else if (state.StartsWith(".."))
        {
            lock (stack)
            {
                stack.RemoveRange(Math.Max(0, stack.Count - state.Split('/').Length), Math.Min(stack.Count, state.Split('/').Length));
            }
        }
        else
        {
            var parts = state.Split('?', 2);
            Type type;
            lock (Routing.Routes)
            {
                type = Routing.Routes[parts[0]];
            }
            var page = (Page)Activator.CreateInstance(type);
            if (parts.Length > 1)
            {
                ApplyQuery(page, parts[1]);
            }
            lock (stack)
            {
                stack.Add(page);
            }
        }
        var after = CurrentPage;
        if (after != before)
        {
            before?.SendDisappearing();
            after.SendAppearing();
        }
        OnPropertyChanged(nameof(CurrentItem));
    }

    static void ApplyQuery(Page page, string query)
    {
        var values = Regex.Split(query, @"&(?=\w+=)").Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
        foreach (var target in new[] { page, page.BindingContext }.Where(t => t != null))
        {
            foreach (QueryPropertyAttribute attribute in target.GetType().GetCustomAttributes(typeof(QueryPropertyAttribute), true))
            {
                if (values.TryGetValue(attribute.QueryId, out var value))
                {
                    target.GetType().GetProperty(attribute.Name).SetValue(target, value);
                }
            }
        }
    }
}
