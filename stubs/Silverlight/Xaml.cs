// Stand-in for Silverlight's XAML parser: builds the elements of an embedded XAML file or of a template.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows;

internal class Xaml
{
    static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
    static readonly Dictionary<string, Type> Types = typeof(Xaml).Assembly.GetExportedTypes().ToDictionary(t => t.Name);
    // Content children fill the first of these that a type has.
    static readonly string[] ContentProperties = { "Children", "Content", "Child", "Setters", "States", "Storyboard", "KeyFrames" };

    readonly Dictionary<string, object> names = new();
    readonly Control templatedParent;
    // The objects being built, outermost first: {StaticResource} looks in their resources.
    readonly List<object> scope = new();

    Xaml(Control templatedParent) => this.templatedParent = templatedParent;

    // Applies root to the component, else to a new object, with a namescope of its own.
    internal static FrameworkElement Build(XElement root, Control templatedParent, object component = null)
    {
        var xaml = new Xaml(templatedParent);
        var built = xaml.Fill(component ?? New(root), root) as FrameworkElement;
        if (built != null) built.NameScope = xaml.names;
        return built;
    }

    static object New(XElement e) => Activator.CreateInstance(TypeOf(e.Name.Namespace, e.Name.LocalName));

    object Fill(object o, XElement e)
    {
        scope.Add(o);
        if (o is ItemsPresenter presenter) presenter.VisualChild = ((ItemsControl)templatedParent).ItemsHost;
        foreach (var a in e.Attributes().Where(a => !a.IsNamespaceDeclaration))
        {
            if (a.Name == X + "Name")
            {
                names[a.Value] = o;
                o.GetType().GetProperty("Name")?.SetValue(o, a.Value);
            }
            else if (o is Setter setter && a.Name == "Property")
            {
                setter.Property = Property(e, a.Value, ((Style)scope[^2]).TargetType);
            }
            else if (a.Name.Namespace != X)
            {
                SetAttribute(o, Property(e, a.Name.LocalName, o.GetType()), a.Value);
            }
        }
        if (o is FrameworkTemplate template)
        {
            template.Root = e.Elements().Single();
        }
        else foreach (var child in e.Elements())
        {
            // A property element (Grid.RowDefinitions) fills that property.
            var isPropertyElement = child.Name.LocalName.Contains('.');
            var p = isPropertyElement ? Property(child, child.Name.LocalName, null)
                : DependencyProperty.For(o.GetType(), ContentProperties.First(n => o.GetType().GetProperty(n) != null));
            var current = Get(o, p);
            if (current == null && p.Type == typeof(IList)) Set(o, p, current = new List<object>());
            foreach (var item in isPropertyElement ? child.Elements() : new[] { child })
            {
                var value = Fill(New(item), item);
                if (current is IDictionary dictionary) dictionary.Add(item.Attribute(X + "Key").Value, value);
                else if (current is IList list) list.Add(value);
                else Set(o, p, value);
            }
        }
        scope.RemoveAt(scope.Count - 1);
        return o;
    }

    void SetAttribute(object o, DependencyProperty p, string value)
    {
        // Only the bare-path form is read: everything between "{Binding " and the closing brace
        // becomes the path. So Path=, Mode= or Converter= settings, which Silverlight's parser
        // understands, end up in the property name.
        if (value.StartsWith("{Binding "))
        {
            ((FrameworkElement)o).Bindings.Add((p, value[9..^1]));
            return;
        }
        var resolved = value.StartsWith("{StaticResource ") ? Resource(value[16..^1])
            : value.StartsWith("{TemplateBinding ") ? templatedParent.GetValue(DependencyProperty.For(templatedParent.GetType(), value[17..^1]))
            : value;
        Set(o, p, Convert(resolved, p.Type));
    }

    object Resource(string key) =>
        Enumerable.Reverse(scope).OfType<FrameworkElement>().Select(f => f.Resources)
            .Append(Application.Current.Resources).First(r => r.ContainsKey(key))[key];

    static void Set(object o, DependencyProperty p, object value)
    {
        if (o is DependencyObject d) d.SetValue(p, value);
        else p.Clr.SetValue(o, value);
    }

    static object Get(object o, DependencyProperty p) => o is DependencyObject d ? d.GetValue(p) : p.Clr.GetValue(o);

    // "Prop" on the given type, or "Owner.Prop" and "prefix:Owner.Prop" on Owner.
    static DependencyProperty Property(XElement e, string name, Type type)
    {
        var dot = name.LastIndexOf('.');
        if (dot >= 0)
        {
            var owner = name.Substring(0, dot);
            var colon = owner.IndexOf(':');
            type = TypeOf(colon < 0 ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(owner.Substring(0, colon)), owner.Substring(colon + 1));
        }
        return DependencyProperty.For(type, name.Substring(dot + 1));
    }

    // The default xmlns names this assembly's types.
    static Type TypeOf(XNamespace ns, string name)
    {
        if (!ns.NamespaceName.StartsWith("clr-namespace:")) return Types[name];
        var parts = ns.NamespaceName.Substring("clr-namespace:".Length).Split(";assembly=");
        return Assembly.Load(parts[1]).GetType(parts[0] + "." + name, true);
    }

    internal static object Convert(object value, Type type)
    {
        if (!(value is string s) || type == typeof(string) || type == typeof(object)) return value;
        if (type.IsEnum) return Enum.Parse(type, s);
        if (type == typeof(Type)) return Types[s];
        // Every brush string gives a SolidColorBrush with no color, where Silverlight parses the
        // named or hex color.
        if (type == typeof(Brush)) return new SolidColorBrush();
        if (type == typeof(GridLength)) return new GridLength(s == "Auto");
        if (type == typeof(Thickness))
        {
            var n = s.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return n.Length == 4 ? new Thickness(n[0], n[1], n[2], n[3]) : new Thickness(n[0], n[^1], n[0], n[^1]);
        }
        return System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
    }
}
