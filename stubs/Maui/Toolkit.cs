// Stand-in for CommunityToolkit.Maui: popup, expander, avatar, converter and behaviour the app uses.
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static Microsoft.Maui.Hosting.MauiAppBuilder UseMauiCommunityToolkit(this Microsoft.Maui.Hosting.MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Views
{
    /// <summary>A popup is open from ShowPopupAsync until Close.</summary>
    [ContentProperty(nameof(Content))]
    public class Popup : Element
    {
        static readonly List<Popup> open = new();
        readonly TaskCompletionSource<object> result = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public View Content { get => Get<View>(); set => Set(value); }
        public Size Size { get; set; }
        public Color Color { get; set; }

        public override IEnumerable<BindableObject> LogicalChildren => Content == null ? Array.Empty<BindableObject>() : new[] { Content };

        /// <summary>The popup in front, or null.</summary>
        public static Popup Current
        {
            get { lock (open) { return open.LastOrDefault(); } }
        }

        internal Task<object> Show()
        {
            lock (open)
            {
                open.Add(this);
            }
            return result.Task;
        }

        public void Close(object result = null)
        {
            lock (open)
            {
                open.Remove(this);
            }
            this.result.TrySetResult(result);
        }
    }

    public static class PopupExtensions
    {
        public static Task<object> ShowPopupAsync(this Page page, Popup popup) => popup.Show();
    }

    public class Expander : View
    {
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Named(nameof(IsExpanded));

        public View Header { get => Get<View>(); set => Set(value); }
        public View Content { get => Get<View>(); set => Set(value); }
        public bool IsExpanded { get => Get<bool>(); set => Set(value); }

        public override IEnumerable<BindableObject> LogicalChildren => base.LogicalChildren.Concat(new[] { Header, Content }.Where(v => v != null));
    }

    public class AvatarView : View { }
}

namespace CommunityToolkit.Maui.Converters
{
    public class InvertedBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;
    }
}

namespace CommunityToolkit.Maui.Behaviors
{
    public class IconTintColorBehavior : Behavior { }
}
