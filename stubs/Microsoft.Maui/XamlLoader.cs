// Plain stand-in for .NET MAUI, written for Core.Maui: loads a page's or dictionary's XAML at run
// time into the tree it describes. Anything it cannot resolve throws, naming the element and the
// attribute; nothing is skipped.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml
{
    public static class Extensions
    {
        /// <summary>Builds the tree that <paramref name="xaml"/> describes onto <paramref name="view"/>, its x:Class root.</summary>
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml) where TXaml : notnull
        {
            new XamlLoader(view).Load(XDocument.Parse(xaml).Root!);
            return view;
        }
    }

    internal sealed class XamlLoader(object root)
    {
        private const string MauiNamespace = "http://schemas.microsoft.com/dotnet/2021/maui";
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        private readonly Dictionary<string, object> _names = new();
        private Type? _dataType;

        public void Load(XElement node)
        {
            Populate(root, node, []);
            if (root is Element element)
                element.NameScope = _names;
        }

        private object Create(XElement node, List<object> ancestors)
        {
            // Only x:String and x:Double are built here, and any other x: element such as x:Int32
            // or x:Boolean throws. .NET MAUI XAML accepts those language primitives.
            if (node.Name.NamespaceName == XamlNamespace)
            {
                return node.Name.LocalName switch
                {
                    "String" => node.Value,
                    "Double" => double.Parse(node.Value, Invariant),
                    _ => throw Fail(node, null, "unknown x: element"),
                };
            }
            var instance = Activator.CreateInstance(ResolveType(node, node.Name))!;
            if (instance is Setter setter)
            {
                var targetType = ancestors.OfType<Style>().Last().TargetType!;
                setter.Property = Attribute(node, "Property");
                var property = targetType.GetProperty(setter.Property) ?? throw Fail(node, "Property", $"{targetType.Name} has no property '{setter.Property}'");
                setter.Value = Convert(Attribute(node, "Value"), property.PropertyType, node, "Value", ancestors);
                return setter;
            }
            Populate(instance, node, ancestors);
            return instance;
        }

        private void Populate(object target, XElement node, List<object> ancestors)
        {
            var scope = ancestors.Append(target).ToList();
            var dataType = node.Attribute(XName.Get("DataType", XamlNamespace));
            if (dataType is not null)
                _dataType = ResolveType(node, ParseName(node, dataType.Value));
            foreach (var attribute in node.Attributes().OrderBy(a => a.Name.LocalName != "Style"))
            {
                if (attribute.IsNamespaceDeclaration || attribute.Name.NamespaceName == XamlNamespace && attribute.Name.LocalName != "Name")
                    continue;
                if (attribute.Name.NamespaceName == XamlNamespace)
                    _names[attribute.Value] = target;
                else
                    SetAttribute(target, node, attribute.Name.LocalName, attribute.Value, scope);
            }
            foreach (var child in node.Elements())
            {
                var name = child.Name.LocalName;
                if (name.StartsWith(node.Name.LocalName + ".", StringComparison.Ordinal))
                {
                    foreach (var value in child.Elements())
                        AddContent(target, name[(node.Name.LocalName.Length + 1)..], Create(value, scope), value, node);
                }
                else
                {
                    var contentProperty = target.GetType().GetCustomAttribute<ContentPropertyAttribute>()?.Name;
                    AddContent(target, contentProperty, Create(child, scope), child, node);
                }
            }
        }

        private void AddContent(object target, string? propertyName, object value, XElement valueNode, XElement node)
        {
            if (target is ResourceDictionary dictionary)
            {
                dictionary.Add(valueNode.Attribute(XName.Get("Key", XamlNamespace))?.Value ?? throw Fail(valueNode, "x:Key", "a resource needs a key"), value);
                return;
            }
            var property = propertyName is null ? null : target.GetType().GetProperty(propertyName);
            if (property is null)
                throw Fail(node, propertyName, $"{target.GetType().Name} takes no content '{valueNode.Name.LocalName}'");
            var current = property.GetValue(target);
            if (current is ResourceDictionary resources && value is ResourceDictionary)
                resources.MergedDictionaries.Add((ResourceDictionary)value);
            else if (current is ResourceDictionary keyed)
                AddContent(keyed, null, value, valueNode, node);
            else if (current is IList list && property.PropertyType != value.GetType())
                list.Add(value);
            else
                property.SetValue(target, value);
        }

        private void SetAttribute(object target, XElement node, string name, string text, List<object> scope)
        {
            try
            {
                var dot = name.IndexOf('.');
                if (dot > 0)
                {
                    var owner = ResolveType(node, XName.Get(name[..dot], MauiNamespace));
                    var setter = owner.GetMethod("Set" + name[(dot + 1)..], BindingFlags.Public | BindingFlags.Static) ?? throw Fail(node, name, "no such attached property");
                    setter.Invoke(null, [target, Convert(text, setter.GetParameters()[1].ParameterType, node, name, scope)]);
                    return;
                }
                var type = target.GetType();
                if (type.GetEvent(name) is { } evt)
                {
                    var handler = root.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? throw Fail(node, name, $"{root.GetType().Name} has no handler '{text}'");
                    evt.AddEventHandler(target, Delegate.CreateDelegate(evt.EventHandlerType!, root, handler));
                    return;
                }
                var property = type.GetProperty(name) ?? throw Fail(node, name, $"{type.Name} has no property '{name}'");
                // Only the binding path is used here. Mode, Converter, StringFormat and other
                // binding arguments are parsed but then ignored, whereas .NET MAUI applies them to
                // the binding.
                if (text.StartsWith("{Binding", StringComparison.Ordinal))
                {
                    var path = Arguments(text)[""].Replace("Path=", string.Empty).Trim();
                    if (_dataType is not null && BindableObject.FindProperty(_dataType, path) is null)
                        throw Fail(node, name, $"{_dataType.Name} (x:DataType) has no property '{path}'");
                    ((BindableObject)target).SetBinding(property, path);
                    return;
                }
                property.SetValue(target, Convert(text, property.PropertyType, node, name, scope));
            }
            catch (Exception exception) when (exception is not XamlParseException)
            {
                throw Fail(node, name, exception.Message);
            }
        }

        private object? Convert(string text, Type type, XElement node, string attribute, List<object> scope)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (text.StartsWith("{StaticResource ", StringComparison.Ordinal))
            {
                var key = Arguments(text)[""];
                foreach (var owner in Enumerable.Reverse(scope))
                {
                    var resources = owner switch { ResourceDictionary d => d, VisualElement v => v.Resources, _ => null };
                    if (resources?.TryGetValue(key, out var found) == true)
                        return found;
                }
                if (Application.Current?.Resources.TryGetValue(key, out var application) == true)
                    return application;
                throw Fail(node, attribute, $"no resource '{key}'");
            }
            // An AppThemeBinding always yields its Light value in this stub and never follows a
            // theme change. .NET MAUI picks Light or Dark from the requested theme and updates the
            // value when the theme changes.
            if (text.StartsWith("{AppThemeBinding ", StringComparison.Ordinal))
                return Convert(Arguments(text)["Light"], type, node, attribute, scope);
            // Every other markup extension, including DynamicResource, x:Static and OnPlatform,
            // throws here. .NET MAUI resolves them.
            if (text.StartsWith('{'))
                throw Fail(node, attribute, $"unknown markup extension '{text}'");
            var numbers = () => text.Split(',').Select(part => double.Parse(part, Invariant)).ToArray();
            return type switch
            {
                _ when type == typeof(string) || type == typeof(object) => text,
                _ when type == typeof(double) => double.Parse(text, Invariant),
                _ when type == typeof(float) => float.Parse(text, Invariant),
                _ when type == typeof(int) => int.Parse(text, Invariant),
                _ when type == typeof(bool) => bool.Parse(text),
                _ when type.IsEnum => Enum.Parse(type, text),
                _ when type == typeof(Color) => Color.Parse(text),
                _ when type == typeof(Brush) => new SolidColorBrush(Color.Parse(text)),
                _ when type == typeof(Type) => ResolveType(node, ParseName(node, text)),
                _ when type == typeof(LayoutOptions) => typeof(LayoutOptions).GetField(text)?.GetValue(null) ?? throw Fail(node, attribute, $"no layout option '{text}'"),
                _ when type == typeof(CornerRadius) => new CornerRadius(double.Parse(text, Invariant)),
                _ when type == typeof(Point) => numbers() is [var x, var y] ? new Point(x, y) : throw Fail(node, attribute, $"bad point '{text}'"),
                _ when type == typeof(Thickness) => numbers() switch
                {
                    [var u] => new Thickness(u),
                    [var h, var v] => new Thickness(h, v),
                    [var l, var t, var r, var b] => new Thickness(l, t, r, b),
                    _ => throw Fail(node, attribute, $"bad thickness '{text}'"),
                },
                _ when type == typeof(RowDefinitionCollection) => new RowDefinitionCollection().With(Lengths(text).Select(l => new RowDefinition(l))),
                _ when type == typeof(ColumnDefinitionCollection) => new ColumnDefinitionCollection().With(Lengths(text).Select(l => new ColumnDefinition(l))),
                _ when type == typeof(Shape) && text.Split(' ') is ["RoundRectangle", var radius] => new RoundRectangle { CornerRadius = double.Parse(radius, Invariant) },
                _ => throw Fail(node, attribute, $"cannot convert '{text}' to {type.Name}"),
            };
        }

        private static IEnumerable<GridLength> Lengths(string text) => text.Split(',').Select(part => part.Trim() switch
        {
            "Auto" => GridLength.Auto,
            "*" => GridLength.Star,
            var star when star.EndsWith('*') => new GridLength(double.Parse(star[..^1], Invariant), GridUnitType.Star),
            var absolute => new GridLength(double.Parse(absolute, Invariant)),
        });

        /// <summary>Splits "{Name positional, Key=Value, ...}" into its arguments; the positional one has the empty key.</summary>
        private static Dictionary<string, string> Arguments(string text)
        {
            var body = text.Trim('{', '}').Trim();
            var space = body.IndexOf(' ');
            var result = new Dictionary<string, string> { [""] = string.Empty };
            foreach (var part in (space < 0 ? string.Empty : body[(space + 1)..]).Split(','))
            {
                var pair = part.Split('=', 2);
                if (pair.Length == 2 && pair[0].Trim() != "Path")
                    result[pair[0].Trim()] = pair[1].Trim();
                else
                    result[""] = part.Trim();
            }
            return result;
        }

        private static XName ParseName(XElement node, string prefixed)
        {
            var colon = prefixed.IndexOf(':');
            var ns = colon < 0 ? node.GetDefaultNamespace() : node.GetNamespaceOfPrefix(prefixed[..colon]) ?? throw Fail(node, null, $"unknown prefix in '{prefixed}'");
            return ns + prefixed[(colon + 1)..];
        }

        private Type ResolveType(XElement node, XName name)
        {
            // A clr-namespace type is looked up only in the root object's assembly, and any
            // assembly= part is dropped. .NET MAUI loads the type from the named assembly.
            var ns = name.NamespaceName;
            Type? type = null;
            if (ns == MauiNamespace)
                type = typeof(Element).Assembly.GetType("Microsoft.Maui.Controls." + name.LocalName) ?? typeof(Element).Assembly.GetType("Microsoft.Maui.Controls.Shapes." + name.LocalName);
            else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
                type = root.GetType().Assembly.GetType(ns["clr-namespace:".Length..].Split(';')[0] + "." + name.LocalName);
            return type ?? throw Fail(node, null, $"unknown type '{name.LocalName}'");
        }

        private static string Attribute(XElement node, string name) => node.Attribute(name)?.Value ?? throw Fail(node, name, "missing");

        private static XamlParseException Fail(XElement node, string? attribute, string message) =>
            new($"<{node.Name.LocalName}>{(attribute is null ? string.Empty : " " + attribute)}: {message}");
    }

    public sealed class XamlParseException(string message) : Exception(message);

    internal static class CollectionExtensions
    {
        public static TList With<TList, T>(this TList list, IEnumerable<T> items) where TList : List<T>
        {
            list.AddRange(items);
            return list;
        }
    }
}
