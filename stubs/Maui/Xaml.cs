// Stand-in for .NET MAUI's XAML loading: builds the element tree of an x:Class from its embedded .xaml at run time.
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml;

public static class Extensions
{
    public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
    {
        XamlLoader.Load(view, callingType);
        return view;
    }
}

static class XamlLoader
{
    const string MauiNs = "http://schemas.microsoft.com/dotnet/2021/maui";
    const string ToolkitNs = "http://schemas.microsoft.com/dotnet/2022/maui/toolkit";
    static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
    static readonly Dictionary<string, XElement> documents = new();
    static readonly HashSet<Assembly> read = new();

    sealed class Context
    {
        public object Root;
        public readonly List<ResourceDictionary> Scopes = new();
        public readonly Dictionary<string, object> Names = new();
    }

    internal static void Load(object root, Type type)
    {
        XElement document;
        lock (documents)
        {
            if (read.Add(type.Assembly))
            {
                foreach (var name in type.Assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml")))
                {
                    var xaml = XDocument.Load(type.Assembly.GetManifestResourceStream(name)).Root;
                    documents[(string)xaml.Attribute(X + "Class") ?? name] = xaml;
                }
            }
            document = documents[type.FullName];
        }
        var context = new Context { Root = root };
        Populate(root, document, context);
        if (root is Element element)
        {
            element.NameScope = context.Names;
        }
    }

    static Type ResolveType(XNamespace ns, string name)
    {
        if (ns == X)
        {
            return name switch { "String" => typeof(string), "Double" => typeof(double), "Int32" => typeof(int), _ => typeof(bool) };
        }
        var prefix = ns.NamespaceName switch
        {
            MauiNs => "Microsoft.Maui.",
            ToolkitNs => "CommunityToolkit.Maui.",
            var clr => clr.Replace("clr-namespace:", "").Split(';')[0] + "."
        };
        if (name == nameof(Color) && ns == MauiNs)
        {
            return typeof(Color);
        }
        return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.IsDynamic ? Type.EmptyTypes : a.GetExportedTypes())
            .FirstOrDefault(t => t.Name == name && (t.Namespace + ".").StartsWith(prefix) && (ns.NamespaceName.StartsWith("clr") ? t.Namespace + "." == prefix : true));
    }

    static Type ResolveTypeRef(string prefixed, XElement scope)
    {
        var parts = prefixed.Trim().Split(':');
        return parts.Length == 1 ? ResolveType(scope.GetDefaultNamespace(), parts[0]) : ResolveType(scope.GetNamespaceOfPrefix(parts[0]), parts[1]);
    }

    static object Create(XElement element, Context context, object parent)
    {
        if (element.Name.LocalName == "OnPlatform")
        {
            var target = ResolveTypeRef((string)element.Attribute(X + "TypeArguments"), element);
            var on = element.Elements().First(e => ((string)e.Attribute("Platform")).Contains("Android"));
            return Conv.To((string)on.Attribute("Value"), target);
        }
        var type = ResolveType(element.Name.Namespace, element.Name.LocalName);
        if (type == null)
        {
            // Visual state groups inside style setters are kept as they are: styles are not applied here.
            return parent is Setter ? element : throw new InvalidOperationException($"XAML: unknown element {element.Name}");
        }
        if (type == typeof(string) || type == typeof(double) || type == typeof(Color))
        {
            return Conv.To(element.Value, type);
        }
        if (type == typeof(DataTemplate))
        {
            var content = element.Elements().Single();
            return new DataTemplate(() => Create(content, context, null));
        }
        var created = Activator.CreateInstance(type);
        if (created is ResourceDictionary dictionary)
        {
            context.Scopes.Add(dictionary);
        }
        Populate(created, element, context);
        return created;
    }

    static void Populate(object target, XElement element, Context context)
    {
        var name = (string)element.Attribute(X + "Name");
        if (name != null)
        {
            context.Names[name] = target;
            if (target is Element named)
            {
                named.StyleId = name;
            }
        }
        foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace != X))
        {
            SetAttribute(target, attribute.Name.LocalName, attribute.Value, element, context);
        }
        foreach (var child in element.Elements())
        {
            if (child.Name.LocalName.Contains('.'))
            {
                var values = child.Elements().Select(c => Create(c, context, target)).ToList();
                SetProperty(target, child.Name.LocalName.Split('.')[1], values);
            }
            else if (target is ResourceDictionary dictionary)
            {
                var value = Create(child, context, target);
                dictionary[(string)child.Attribute(X + "Key") ?? ((Style)value).TargetType] = value;
            }
            else
            {
                var content = target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true).Name;
                SetProperty(target, content, new List<object> { Create(child, context, target) });
            }
        }
    }

    static void SetProperty(object target, string name, List<object> values)
    {
        var property = target.GetType().GetProperty(name);
        if (property.CanWrite && values.Count == 1 && (values[0] == null || values[0] is XElement || property.PropertyType.IsInstanceOfType(values[0]) || property.PropertyType.IsValueType))
        {
            property.SetValue(target, Conv.To(values[0], property.PropertyType));
            return;
        }
        var list = (System.Collections.IList)property.GetValue(target);
        foreach (var value in values)
        {
            list.Add(value);
        }
    }

    static void SetAttribute(object target, string name, string text, XElement element, Context context)
    {
        var eventInfo = target.GetType().GetEvent(name);
        if (eventInfo != null)
        {
            var handler = context.Root.GetType().GetMethod(text, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, context.Root, handler));
            return;
        }
        object value = text;
        if (text.StartsWith('{'))
        {
            value = Markup(text, element, context);
            if (value is Binding binding)
            {
                ((BindableObject)target).SetBinding(BindableProperty.Named(name), binding);
                return;
            }
        }
        var property = name.Contains('.') ? null : target.GetType().GetProperty(name);
        if (property?.CanWrite == true)
        {
            property.SetValue(target, Conv.To(value, property.PropertyType));
        }
        else
        {
            ((BindableObject)target).SetValue(BindableProperty.Named(name), value);
        }
    }

    /// <summary>{Binding path, Converter=...}, {StaticResource key}, {x:Static type.member}, {DataTemplate type}, {prefix:Type}.</summary>
    static object Markup(string text, XElement element, Context context)
    {
        var inner = text.Trim()[1..^1].Trim();
        var space = inner.IndexOf(' ');
        var kind = space < 0 ? inner : inner[..space];
        var arguments = SplitArguments(space < 0 ? "" : inner[(space + 1)..]);
        switch (kind)
        {
            case "Binding":
                var binding = new Binding();
                foreach (var argument in arguments)
                {
                    var pair = argument.Split('=', 2);
                    if (pair.Length == 1)
                    {
                        binding.Path = pair[0].Trim();
                    }
                    else if (pair[0].Trim() == "Converter")
                    {
                        binding.Converter = (IValueConverter)Markup(pair[1].Trim(), element, context);
                    }
                    else
                    {
                        typeof(Binding).GetProperty(pair[0].Trim()).SetValue(binding, pair[1].Trim());
                    }
                }
                return binding;
            case "StaticResource":
                var key = arguments[0].Trim();
                foreach (var scope in Enumerable.Reverse(context.Scopes).Append(Application.Current?.Resources))
                {
                    if (scope != null && scope.TryGetValue(key, out var resource))
                    {
                        return resource;
                    }
                }
                throw new KeyNotFoundException($"XAML: no resource {key}");
            case "x:Static":
                var member = arguments[0].Trim();
                var dot = member.LastIndexOf('.');
                var owner = ResolveTypeRef(member[..dot], element);
                return (object)owner.GetProperty(member[(dot + 1)..], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null)
                    ?? owner.GetField(member[(dot + 1)..]).GetValue(null);
            case "DataTemplate":
                return new DataTemplate(ResolveTypeRef(arguments[0], element));
            default:
                return Activator.CreateInstance(ResolveTypeRef(kind, element));
        }
    }

    static List<string> SplitArguments(string text)
    {
        var parts = new List<string>();
        int depth = 0, start = 0;
        for (var i = 0; i < text.Length; i++)
        {
            depth += text[i] == '{' ? 1 : text[i] == '}' ? -1 : 0;
            if (text[i] == ',' && depth == 0)
            {
                parts.Add(text[start..i]);
                start = i + 1;
            }
        }
        if (text.Length > start)
        {
            parts.Add(text[start..]);
        }
        return parts;
    }
}
