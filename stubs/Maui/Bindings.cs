// Stand-in for .NET MAUI: bindable objects, elements and bindings (no renderer).
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

/// <summary>A property of a bindable object, known by its name.</summary>
public sealed class BindableProperty
{
    static readonly Dictionary<string, BindableProperty> all = new();

    BindableProperty(string name) => PropertyName = name;

    public string PropertyName { get; }

    public static BindableProperty Named(string name)
    {
        lock (all)
        {
            if (!all.TryGetValue(name, out var property))
            {
                all[name] = property = new BindableProperty(name);
            }
            return property;
        }
    }
}

public interface IValueConverter
{
    object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
}

public abstract class BindingBase { }

public class Binding : BindingBase
{
    public Binding() { }
    public Binding(string path) => Path = path;

    public string Path { get; set; }
    public IValueConverter Converter { get; set; }
    public object ConverterParameter { get; set; }
    public object Source { get; set; }

    /// <summary>Reads the path on a source; false when a part of it is missing.</summary>
    public static bool TryEvaluate(object source, string path, out object value, Action<INotifyPropertyChanged> watch = null)
    {
        value = source;
        foreach (var part in (path ?? ".").Split('.', StringSplitOptions.RemoveEmptyEntries))
        {
            if (value == null)
            {
                return false;
            }
            if (value is INotifyPropertyChanged observable)
            {
                watch?.Invoke(observable);
            }
            var property = value.GetType().GetProperty(part);
            if (property?.GetMethod == null)
            {
                return false;
            }
            value = property.GetValue(value);
        }
        return true;
    }
}

/// <summary>One binding of one target property: follows INotifyPropertyChanged along its path.</summary>
sealed class BindingExpression
{
    readonly BindableObject target;
    readonly BindableProperty property;
    readonly Binding binding;
    readonly List<INotifyPropertyChanged> watched = new();
    internal bool Applying;

    internal BindingExpression(BindableObject target, BindableProperty property, Binding binding)
    {
        this.target = target;
        this.property = property;
        this.binding = binding;
    }

    object Source => binding.Source ?? target.BindingContext;

    internal void Apply()
    {
        lock (watched)
        {
            foreach (var observable in watched)
            {
                observable.PropertyChanged -= OnSourceChanged;
            }
            watched.Clear();
        }
        var source = Source;
        if (source == null || !Binding.TryEvaluate(source, binding.Path, out var value, Watch))
        {
            return;
        }
        if (binding.Converter != null)
        {
            value = binding.Converter.Convert(value, target.PropertyType(property.PropertyName) ?? typeof(object), binding.ConverterParameter, CultureInfo.CurrentCulture);
        }
        Applying = true;
        try
        {
            target.SetValue(property, value);
        }
        finally
        {
            Applying = false;
        }
    }

    void Watch(INotifyPropertyChanged observable)
    {
        lock (watched)
        {
            watched.Add(observable);
            observable.PropertyChanged += OnSourceChanged;
        }
    }

    void OnSourceChanged(object sender, PropertyChangedEventArgs e) => Apply();

    /// <summary>A value set on the target, not by the binding (the user typed or picked it), goes back to the source.</summary>
    internal void WriteBack(object value)
    {
        var parts = (binding.Path ?? ".").Split('.', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || !Binding.TryEvaluate(Source, string.Join('.', parts[..^1]), out var owner) || owner == null)
        {
            return;
        }
        var sourceProperty = owner.GetType().GetProperty(parts[^1]);
        if (sourceProperty?.SetMethod?.IsPublic != true)
        {
            return;
        }
        if (binding.Converter != null)
        {
            value = binding.Converter.ConvertBack(value, sourceProperty.PropertyType, binding.ConverterParameter, CultureInfo.CurrentCulture);
        }
        sourceProperty.SetValue(owner, Conv.To(value, sourceProperty.PropertyType));
    }
}

/// <summary>An object with a value store for its properties, bindings and an inherited binding context.</summary>
public class BindableObject : INotifyPropertyChanged
{
    readonly Dictionary<string, object> values = new();
    readonly Dictionary<string, BindingExpression> bindings = new();
    object ownContext;
    object inheritedContext;
    bool hasOwnContext;

    public event PropertyChangedEventHandler PropertyChanged;

    public object BindingContext
    {
        get => hasOwnContext ? ownContext : inheritedContext;
        set
        {
            ownContext = value;
            hasOwnContext = true;
            ContextChanged();
        }
    }

    internal void InheritBindingContext(object context)
    {
        inheritedContext = context;
        if (!hasOwnContext)
        {
            ContextChanged();
        }
    }

    void ContextChanged()
    {
        BindingExpression[] all;
        lock (values)
        {
            all = bindings.Values.ToArray();
        }
        foreach (var expression in all)
        {
            expression.Apply();
        }
        foreach (var child in LogicalChildren.ToArray())
        {
            child.InheritBindingContext(BindingContext);
        }
        OnPropertyChanged(nameof(BindingContext));
    }

    /// <summary>The objects that inherit this object's binding context.</summary>
    public virtual IEnumerable<BindableObject> LogicalChildren => Array.Empty<BindableObject>();

    public object GetValue(BindableProperty property) => GetValue(property.PropertyName);

    public object GetValue(string name)
    {
        lock (values)
        {
            return values.TryGetValue(name, out var value) ? value : null;
        }
    }

    public void SetValue(BindableProperty property, object value)
    {
        var type = PropertyType(property.PropertyName);
        if (type != null)
        {
            value = Conv.To(value, type);
        }
        BindingExpression expression;
        lock (values)
        {
            values.TryGetValue(property.PropertyName, out var old);
            if (Equals(old, value) && values.ContainsKey(property.PropertyName))
            {
                return;
            }
            values[property.PropertyName] = value;
            bindings.TryGetValue(property.PropertyName, out expression);
        }
        if (value is BindableObject child && child != this && LogicalChildren.Contains(child))
        {
            Adopt(child);
        }
        OnPropertyChanged(property.PropertyName);
        if (expression is { Applying: false })
        {
            expression.WriteBack(value);
        }
    }

    public void SetBinding(BindableProperty property, BindingBase binding)
    {
        var expression = new BindingExpression(this, property, (Binding)binding);
        lock (values)
        {
            bindings[property.PropertyName] = expression;
        }
        expression.Apply();
    }

    public void SetBinding(BindableProperty property, string path) => SetBinding(property, new Binding(path));

    /// <summary>Makes this object the parent of a child: the child inherits the binding context.</summary>
    protected internal void Adopt(BindableObject child)
    {
        if (child is Element element && this is Element parent)
        {
            element.Parent = parent;
        }
        child.InheritBindingContext(BindingContext);
    }

    protected T Get<T>(T fallback = default, [CallerMemberName] string name = "")
    {
        var value = GetValue(name);
        return value is T typed ? typed : fallback;
    }

    protected void Set(object value, [CallerMemberName] string name = "") => SetValue(BindableProperty.Named(name), value);

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    static readonly Dictionary<(Type, string), PropertyInfo> properties = new();

    internal Type PropertyType(string name)
    {
        lock (properties)
        {
            var key = (GetType(), name);
            if (!properties.TryGetValue(key, out var property))
            {
                properties[key] = property = GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            }
            return property?.PropertyType;
        }
    }
}

public class Element : BindableObject
{
    internal Dictionary<string, object> NameScope;

    public Element Parent { get; set; }

    /// <summary>The x:Name given in XAML.</summary>
    public string StyleId { get; set; }
}

public static class NameScopeExtensions
{
    public static T FindByName<T>(this Element element, string name) =>
        element.NameScope != null && element.NameScope.TryGetValue(name, out var found) ? (T)found : default;
}

/// <summary>A list whose items become logical children of its owner.</summary>
public class ElementList<T> : System.Collections.ObjectModel.Collection<T>
{
    readonly BindableObject owner;

    public ElementList(BindableObject owner) => this.owner = owner;

    protected override void InsertItem(int index, T item)
    {
        base.InsertItem(index, item);
        if (item is BindableObject child)
        {
            owner.Adopt(child);
        }
    }
}

/// <summary>Converts XAML strings and bound values to a property's type.</summary>
public static class Conv
{
    public static object To(object value, Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        if (value == null || type.IsInstanceOfType(value))
        {
            return value ?? (type.IsValueType ? Activator.CreateInstance(type) : null);
        }
        if (value is string text)
        {
            return FromString(text.Trim(), type);
        }
        if (type == typeof(GridLength) && value is IConvertible)
        {
            return new GridLength(System.Convert.ToDouble(value));
        }
        if (type == typeof(Thickness) && value is IConvertible)
        {
            return new Thickness(System.Convert.ToDouble(value));
        }
        if (type == typeof(string))
        {
            return value.ToString();
        }
        if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type) && !type.IsEnum)
        {
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
        return value;
    }

    static object FromString(string text, Type type)
    {
        double[] Numbers() => text.Split(',').Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
        if (type.IsEnum)
        {
            return Enum.Parse(type, text.Split(',')[0], true);
        }
        if (type == typeof(Color))
        {
            return Color.Parse(text);
        }
        if (type == typeof(ImageSource))
        {
            return ImageSource.FromFile(text);
        }
        if (type == typeof(Thickness))
        {
            var n = Numbers();
            return n.Length switch { 1 => new Thickness(n[0]), 2 => new Thickness(n[0], n[1]), _ => new Thickness(n[0], n[1], n[2], n[3]) };
        }
        if (type == typeof(Size))
        {
            var n = Numbers();
            return new Size(n[0], n[1]);
        }
        if (type == typeof(GridLength))
        {
            return text == "Auto" ? GridLength.Auto
                : text.EndsWith('*') ? new GridLength(text == "*" ? 1 : double.Parse(text[..^1], CultureInfo.InvariantCulture), GridUnitType.Star)
                : new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
        }
        if (type == typeof(LayoutOptions))
        {
            return typeof(LayoutOptions).GetField(text).GetValue(null);
        }
        if (type == typeof(object) || type == typeof(string))
        {
            return text;
        }
        if (type == typeof(double) && text == "Large")
        {
            return 22d; // named font size
        }
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }
}
