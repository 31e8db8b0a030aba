// Stand-in for the phone, not a real device: starts the app through MauiProgram.CreateMauiApp() as the MAUI host
// does, prints the screen as text whenever it changes and takes typed commands, from a terminal or from a pipe.
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

const string Help = "Commands: tap <name|text|image|row text> | type <name|placeholder> = <text> | pick <name|title> = <item|number>"
    + " | tab <title> | back | answer [<button>] | sleep | resume | wait <seconds> | show | quit";

Console.WriteLine(Help);
Application app = null;
await MainThread.InvokeOnMainThreadAsync(() =>
{
    app = zendavio.time.MauiProgram.CreateMauiApp().CreateApplication();
    app.SendStart();
});
var screen = new Screen(app);
using var refresh = new Timer(_ => MainThread.BeginInvokeOnMainThread(() => screen.Print(false)), null, 0, 300);

while (Console.ReadLine() is { } line)
{
    var words = line.Trim().Split(' ', 2);
    var argument = words.Length > 1 ? words[1].Trim() : "";
    var target = argument.Split('=', 2)[0].Trim();
    var value = argument.Contains('=') ? argument.Split('=', 2)[1].Trim() : "";
    switch (words[0])
    {
        case "":
            continue;
        case "quit":
            return;
        case "wait":
            Thread.Sleep(TimeSpan.FromSeconds(double.Parse(argument, System.Globalization.CultureInfo.InvariantCulture)));
            continue;
    }
    await MainThread.InvokeOnMainThreadAsync(() =>
    {
        try
        {
        var message = words[0] switch
        {
            "tap" => screen.Tap(target),
            "type" => screen.Type(target, value),
            "pick" => screen.Pick(target, value),
            "tab" => screen.SwitchTab(argument),
            "back" => Go(".."),
            "answer" => screen.Answer(argument),
            "sleep" => Run(app.SendSleep),
            "resume" => Run(app.SendResume),
            "show" => Run(() => screen.Print(true)),
            _ => Help
        };
        if (message != null)
        {
            Console.WriteLine("> " + message);
        }
        }
        catch (Exception e)
        {
            Console.WriteLine("> the app failed: " + e);
        }
    });
}

static string Go(string route)
{
    Shell.Current.GoToAsync(route);
    return null;
}

static string Run(Action action)
{
    action();
    return null;
}

/// <summary>The screen as text: the page, its tabs, every visible element with what it shows, the open popup and alert.</summary>
sealed class Screen
{
    readonly Application app;
    readonly List<(Element Element, string Key)> shown = new();
    string last;

    public Screen(Application app) => this.app = app;

    public void Print(bool always)
    {
        string text;
        try
        {
            text = Render();
        }
        catch (InvalidOperationException)
        {
            return; // a list changed while it was read: the next round shows it
        }
        catch (Exception e)
        {
            text = "The app failed: " + e;
        }
        if (always || text != last)
        {
            Console.WriteLine(text);
            last = text;
        }
    }

    string Render()
    {
        shown.Clear();
        var lines = new List<string>();
        var shell = Shell.Current;
        var page = shell?.CurrentPage ?? app.MainPage;
        lines.Add($"===== {page?.GetType().Name} =====");
        if (shell?.CurrentItem?.Items.Count > 1)
        {
            lines.Add("Tabs: " + string.Join(" | ", shell.CurrentItem.Items.Select(t =>
                (t == shell.CurrentTab ? $"[{t.Title}]" : t.Title) + (!t.IsVisible ? " (hidden)" : !t.IsEnabled ? " (disabled)" : ""))));
        }
        var popup = Popup.Current;
        Walk(page, lines, "  ", popup == null);
        if (popup != null)
        {
            lines.Add("----- Popup -----");
            Walk(popup, lines, "  ", true);
        }
        if (Alert.Current is { } alert)
        {
            lines.Add($"----- Alert: {alert.Title} -----");
            lines.Add("  " + alert.Message);
            lines.Add("  " + string.Join(" ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => $"[{b}]")));
        }
        return string.Join(Environment.NewLine, lines);
    }

    void Walk(BindableObject node, List<string> lines, string indent, bool active)
    {
        if (node is VisualElement { IsVisible: false })
        {
            return;
        }
        if (node is ListView list)
        {
            foreach (var cell in list.Cells)
            {
                var row = new List<string>();
                var first = shown.Count;
                Walk(cell, row, "", active);
                lines.Add(indent + "* " + string.Join("  ", row.Select(r => r.Trim())));
                if (shown.Count > first)
                {
                    shown.Add((shown[first].Element, string.Join(" ", row.Select(r => r.Trim()))));
                }
            }
            return;
        }
        if (node is Expander expander)
        {
            var header = new List<string>();
            Walk(expander.Header, header, "", active);
            lines.Add(indent + (expander.IsExpanded ? "v " : "> ") + string.Join("  ", header.Select(h => h.Trim())));
            if (expander.IsExpanded)
            {
                Walk(expander.Content, lines, indent + "  ", active);
            }
            return;
        }
        var (text, keys) = Describe(node);
        if (text != null)
        {
            var disabled = node is VisualElement { IsEnabled: false } && (node is Button or InputView or Picker || node is View { GestureRecognizers.Count: > 0 });
            lines.Add(indent + text.ReplaceLineEndings(" / ") + (disabled ? " (disabled)" : ""));
            if (active && node is Element element)
            {
                shown.AddRange(keys.Append(element.StyleId).Where(k => !string.IsNullOrEmpty(k)).Select(k => (element, k)));
            }
        }
        foreach (var child in node.LogicalChildren.Where(c => c is View or ViewCell))
        {
            Walk(child, lines, indent, active);
        }
    }

    static (string Text, string[] Keys) Describe(BindableObject node) => node switch
    {
        Label { Text.Length: > 0 } label => (label.Text, new[] { label.Text }),
        Button button => ($"[{button.Text}]", new[] { button.Text }),
        InputView input => ($"{input.GetType().Name}: \"{input.Text}\" ({input.Placeholder}){(input.IsReadOnly ? " (read-only)" : "")}", new[] { input.Placeholder }),
        Picker picker => ($"Picker {picker.Title}: {SelectedText(picker)}  [{string.Join(" | ", picker.Items.Select((item, i) => $"{i + 1}: {item}"))}]", new[] { picker.Title }),
        Image { Source: not null } image => ($"<{image.Source}>", new[] { image.Source.ToString() }),
        AvatarView avatar => ($"({avatar.GetValue("Text")})", Array.Empty<string>()),
        _ => (null, null)
    };

    static string SelectedText(Picker picker)
    {
        var index = picker.ItemsSource?.IndexOf(picker.SelectedItem) ?? -1;
        return index < 0 ? "-" : picker.Items[index];
    }

    T Find<T>(string key) where T : Element
    {
        Render();
        var matches = shown.Where(s => s.Element is T).ToList();
        return (T)(matches.FirstOrDefault(s => string.Equals(s.Key, key, StringComparison.OrdinalIgnoreCase)).Element
            ?? matches.FirstOrDefault(s => s.Key.Contains(key, StringComparison.OrdinalIgnoreCase)).Element);
    }

    static bool Enabled(Element element)
    {
        for (var e = element; e != null; e = e.Parent)
        {
            if (e is VisualElement { IsEnabled: false })
            {
                return false;
            }
        }
        return true;
    }

    public string Tap(string key)
    {
        if (Alert.Current != null)
        {
            return "answer the alert first";
        }
        var target = Find<Element>(key);
        if (target == null || !Enabled(target))
        {
            return target == null ? $"nothing shown as '{key}'" : $"'{key}' is disabled";
        }
        if (target is Button button)
        {
            button.SendClicked();
            return null;
        }
        Element child = null;
        for (var e = target; e != null; child = e, e = e.Parent)
        {
            if (e is View { GestureRecognizers.Count: > 0 } view)
            {
                foreach (var recognizer in view.GestureRecognizers.ToList())
                {
                    recognizer.SendTapped(view);
                }
                return null;
            }
            if (e is Expander expander && child == expander.Header)
            {
                expander.IsExpanded = !expander.IsExpanded;
                return null;
            }
            if (e is ListView list && child is ViewCell cell)
            {
                list.SendItemTapped(cell.BindingContext);
                return null;
            }
        }
        return $"'{key}' takes no taps";
    }

    public string Type(string key, string text)
    {
        var input = Find<InputView>(key);
        if (input == null || input.IsReadOnly || !Enabled(input))
        {
            return input == null ? $"no entry '{key}'" : $"'{key}' takes no input";
        }
        input.Focus();
        input.Text = text.Length > input.MaxLength ? text[..input.MaxLength] : text;
        input.Unfocus();
        return null;
    }

    public string Pick(string key, string choice)
    {
        var picker = Find<Picker>(key);
        var items = picker?.Items;
        var index = items == null ? -1 : int.TryParse(choice, out var number) ? number - 1
            : items.ToList().FindIndex(i => string.Equals(i, choice, StringComparison.OrdinalIgnoreCase));
        if (index < 0 || index >= (items?.Count ?? 0))
        {
            return picker == null ? $"no picker '{key}'" : $"'{choice}' is not a choice";
        }
        picker.SelectedItem = picker.ItemsSource[index];
        return null;
    }

    public string SwitchTab(string title)
    {
        var tab = Shell.Current.CurrentItem?.Items.FirstOrDefault(t => string.Equals(t.Title, title, StringComparison.OrdinalIgnoreCase));
        if (tab == null || !tab.IsVisible || !tab.IsEnabled || Alert.Current != null)
        {
            return tab == null ? $"no tab '{title}'" : $"tab '{title}' can't be chosen now";
        }
        var content = tab as ShellContent ?? ((ShellSection)tab).Items[0];
        Shell.Current.GoToAsync("//" + content.Route);
        return null;
    }

    public string Answer(string button)
    {
        if (Alert.Current is not { } alert)
        {
            return "no alert is open";
        }
        alert.Answer(alert.Accept != null && string.Equals(button, alert.Accept, StringComparison.OrdinalIgnoreCase));
        return null;
    }
}
