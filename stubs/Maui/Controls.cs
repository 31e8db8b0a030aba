// Stand-in for .NET MAUI: the views, layouts and values the app uses; they keep state, nothing is drawn.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui
{
    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
        public Thickness(double left, double top, double right, double bottom) => (Left, Top, Right, Bottom) = (left, top, right, bottom);

        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }
    }

    public enum TextAlignment { Start, Center, End }

    public enum TextType { Text, Html }
}

namespace Microsoft.Maui.Controls
{
    public enum FontAttributes { None, Bold, Italic }

    public enum GridUnitType { Absolute, Star, Auto }

    public enum ListViewSelectionMode { None, Single }

    public struct GridLength
    {
        public GridLength(double value, GridUnitType type = GridUnitType.Absolute) => (Value, GridUnitType) = (value, type);

        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public static GridLength Auto => new(1, GridUnitType.Auto);
    }

    public struct LayoutOptions
    {
        public static readonly LayoutOptions Start = new(), Center = new(), End = new(), Fill = new(),
            StartAndExpand = new(), CenterAndExpand = new(), EndAndExpand = new(), FillAndExpand = new();
    }

    public class ImageSource
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromResource(string resource) => new FileImageSource { File = resource };
        public static ImageSource FromStream(Func<Stream> stream) => new ImageSource();
        public static implicit operator ImageSource(string file) => FromFile(file);
        public override string ToString() => "(Bild)";
    }

    public class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public override string ToString() => File;
    }

    public class Brush
    {
        public static Brush Gray => new();
    }

    public class Command : ICommand
    {
        readonly Action<object> execute;

        public Command(Action execute) : this(_ => execute()) { }
        public Command(Action<object> execute) => this.execute = execute;

        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => execute(parameter);
    }

    public class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => execute((T)o)) { }
    }

    public class FocusEventArgs : EventArgs { }

    public class TappedEventArgs : EventArgs { }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item) => Item = item;
        public object Item { get; }
    }

    public class ResourceDictionary : Dictionary<string, object> { }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Named(nameof(IsVisible));
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Named(nameof(IsEnabled));
        public static readonly BindableProperty RotationProperty = BindableProperty.Named(nameof(Rotation));

        public bool IsVisible { get => Get(true); set => Set(value); }
        public bool IsEnabled { get => Get(true); set => Set(value); }
        public double Rotation { get => Get<double>(); set => Set(value); }
        public double Opacity { get => Get(1d); set => Set(value); }
        public double HeightRequest { get => Get(-1d); set => Set(value); }
        public double WidthRequest { get => Get(-1d); set => Set(value); }
        public double MinimumHeightRequest { get => Get(-1d); set => Set(value); }
        public double MinimumWidthRequest { get => Get(-1d); set => Set(value); }
        public double MaximumHeightRequest { get => Get(double.PositiveInfinity); set => Set(value); }
        public Color BackgroundColor { get => Get<Color>(); set => Set(value); }
        public ResourceDictionary Resources { get; set; } = new();
        public IList<Behavior> Behaviors { get; } = new List<Behavior>();

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        public bool Focus()
        {
            Focused?.Invoke(this, new FocusEventArgs());
            return true;
        }

        public void Unfocus() => Unfocused?.Invoke(this, new FocusEventArgs());
    }

    public class Behavior : BindableObject { }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Named(nameof(Margin));

        public View() => GestureRecognizers = new ElementList<TapGestureRecognizer>(this);

        public Thickness Margin { get => Get<Thickness>(); set => Set(value); }
        public LayoutOptions HorizontalOptions { get => Get<LayoutOptions>(); set => Set(value); }
        public LayoutOptions VerticalOptions { get => Get<LayoutOptions>(); set => Set(value); }
        public IList<TapGestureRecognizer> GestureRecognizers { get; }

        public override IEnumerable<BindableObject> LogicalChildren => GestureRecognizers;
    }

    public class TapGestureRecognizer : Element
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Named(nameof(Command));

        public ICommand Command { get => Get<ICommand>(); set => Set(value); }
        public object CommandParameter { get => GetValue(nameof(CommandParameter)); set => Set(value); }
        public int NumberOfTapsRequired { get; set; } = 1;

        public event EventHandler<TappedEventArgs> Tapped;

        /// <summary>What a tap on the element does: the Tapped handlers, then the command.</summary>
        public void SendTapped(View sender)
        {
            Tapped?.Invoke(sender, new TappedEventArgs());
            if (Command?.CanExecute(CommandParameter) == true)
            {
                Command.Execute(CommandParameter);
            }
        }
    }

    [ContentProperty(nameof(Children))]
    public class Layout : View
    {
        public Layout() => Children = new ElementList<View>(this);

        public IList<View> Children { get; }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }

        public override IEnumerable<BindableObject> LogicalChildren => base.LogicalChildren.Concat(Children);
    }

    public class StackLayout : Layout { }

    public class RowDefinition : Element
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Named(nameof(Height));

        public GridLength Height { get => Get(new GridLength(1, GridUnitType.Star)); set => Set(value); }
    }

    public class ColumnDefinition : Element
    {
        public GridLength Width { get => Get(new GridLength(1, GridUnitType.Star)); set => Set(value); }
    }

    public class Grid : Layout
    {
        public Grid()
        {
            RowDefinitions = new ElementList<RowDefinition>(this);
            ColumnDefinitions = new ElementList<ColumnDefinition>(this);
        }

        public IList<RowDefinition> RowDefinitions { get; }
        public IList<ColumnDefinition> ColumnDefinitions { get; }
        public double RowSpacing { get; set; }
        public double ColumnSpacing { get; set; }

        public override IEnumerable<BindableObject> LogicalChildren => base.LogicalChildren.Concat(RowDefinitions);

        public static void SetRow(BindableObject view, int row) => view.SetValue(BindableProperty.Named("Grid.Row"), row);
        public static void SetColumn(BindableObject view, int column) => view.SetValue(BindableProperty.Named("Grid.Column"), column);
        public static void SetColumnSpan(BindableObject view, int span) => view.SetValue(BindableProperty.Named("Grid.ColumnSpan"), span);
    }

    [ContentProperty(nameof(Content))]
    public class ContentView : View
    {
        public View Content { get => Get<View>(); set => Set(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }

        public override IEnumerable<BindableObject> LogicalChildren => Content == null ? base.LogicalChildren : base.LogicalChildren.Append(Content);
    }

    public class Frame : ContentView { }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Named(nameof(Text));

        public string Text { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get<Color>(); set => Set(value); }
        public double FontSize { get => Get<double>(); set => Set(value); }
        public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
        public TextAlignment HorizontalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
        public TextType TextType { get => Get<TextType>(); set => Set(value); }
    }

    public class Button : View
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }

        public event EventHandler Clicked;

        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            Command?.Execute(null);
        }
    }

    public class InputView : View
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public string Placeholder { get => Get<string>(); set => Set(value); }
        public bool IsReadOnly { get => Get<bool>(); set => Set(value); }
        public int MaxLength { get => Get(int.MaxValue); set => Set(value); }
    }

    public class Entry : InputView { }

    public class Editor : InputView { }

    public class Image : View
    {
        public ImageSource Source { get => Get<ImageSource>(); set => Set(value); }
    }

    public class Picker : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Named(nameof(ItemsSource));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Named(nameof(SelectedItem));

        public string Title { get => Get<string>(); set => Set(value); }
        public IList ItemsSource { get => Get<IList>(); set => Set(value); }
        public object SelectedItem { get => GetValue(nameof(SelectedItem)); set => Set(value); }
        public BindingBase ItemDisplayBinding { get; set; }

        /// <summary>The texts the picker shows for its items.</summary>
        public IList<string> Items => (ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
            .Select(item => Binding.TryEvaluate(item, (ItemDisplayBinding as Binding)?.Path, out var text) ? text?.ToString() : item?.ToString())
            .ToList();

        protected override void OnPropertyChanged(string propertyName = null)
        {
            if (propertyName == nameof(ItemsSource) && SelectedItem != null && ItemsSource?.Contains(SelectedItem) != true)
            {
                SelectedItem = null;
            }
            base.OnPropertyChanged(propertyName);
        }
    }

    public class DataTemplate
    {
        readonly Func<object> create;

        public DataTemplate(Func<object> create) => this.create = create;
        public DataTemplate(Type type) : this(() => Activator.CreateInstance(type)) { }

        public object CreateContent() => create();
    }

    [ContentProperty(nameof(View))]
    public class ViewCell : Element
    {
        public View View { get => Get<View>(); set => Set(value); }

        public override IEnumerable<BindableObject> LogicalChildren => View == null ? Array.Empty<BindableObject>() : new[] { View };
    }

    public class ListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Named(nameof(ItemsSource));
        INotifyCollectionChanged observed;

        public IEnumerable ItemsSource { get => Get<IEnumerable>(); set => Set(value); }
        public DataTemplate ItemTemplate { get => Get<DataTemplate>(); set => Set(value); }
        public int RowHeight { get; set; }
        public ListViewSelectionMode SelectionMode { get; set; }

        /// <summary>One cell per item, made from the item template with the item as its binding context.</summary>
        public IReadOnlyList<ViewCell> Cells { get; private set; } = Array.Empty<ViewCell>();

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public void SendItemTapped(object item) => ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item));

        protected override void OnPropertyChanged(string propertyName = null)
        {
            if (propertyName is nameof(ItemsSource) or nameof(ItemTemplate))
            {
                if (observed != null)
                {
                    observed.CollectionChanged -= ItemsChanged;
                }
                observed = ItemsSource as INotifyCollectionChanged;
                if (observed != null)
                {
                    observed.CollectionChanged += ItemsChanged;
                }
                ItemsChanged(null, null);
            }
            base.OnPropertyChanged(propertyName);
        }

        void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            object[] items;
            lock (this)
            {
                try
                {
                    items = ItemsSource?.Cast<object>().ToArray() ?? Array.Empty<object>();
                }
                catch (InvalidOperationException)
                {
                    return; // changed meanwhile: the next change event builds the cells again
                }
                Cells = items.Select(item =>
                {
                    var cell = ItemTemplate?.CreateContent() as ViewCell ?? new ViewCell { View = new Label { Text = item?.ToString() } };
                    cell.Parent = this;
                    cell.BindingContext = item;
                    return cell;
                }).ToList();
            }
            OnPropertyChanged(nameof(Cells));
        }
    }
}

namespace Microsoft.Maui.Controls.Shapes
{
    public class Line : View
    {
        public double X2 { get; set; }
        public double StrokeThickness { get; set; }
        public Brush Stroke { get; set; }
    }
}

namespace Microsoft.Maui.Controls.PlatformConfiguration
{
    public sealed class Android { }
}
