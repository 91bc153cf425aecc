// Stand-in for Xamarin.Forms (not served here): the runtime XAML loader behind Extensions.LoadFromXaml.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.Load(view, callingType);
            return view;
        }
    }

    class XamlLoader
    {
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string McNs = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<Assembly, Dictionary<string, XElement>> xamlByClass = new Dictionary<Assembly, Dictionary<string, XElement>>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static readonly HashSet<string> probed = new HashSet<string>();

        readonly object root;
        readonly Assembly assembly;
        readonly HashSet<string> ignorable;
        readonly List<Dictionary<string, object>> scopes;   // the tree's own names first, then the enclosing trees'
        List<object> parents;                               // the objects being built, outermost first
        readonly List<Action> deferred = new List<Action>();
        XElement current;                                   // the element whose attributes are being read

        XamlLoader(object root, Assembly assembly, HashSet<string> ignorable, List<Dictionary<string, object>> scopes, List<object> parents)
        {
            this.root = root;
            this.assembly = assembly;
            this.ignorable = ignorable;
            this.scopes = scopes;
            this.parents = parents;
        }

        /// <summary>
        /// Failures throw InvalidOperationException, or the loader's own UnresolvedReference for an
        /// x:Reference that never resolves, with no line information, where Xamarin.Forms throws
        /// XamlParseException carrying the line and position.
        /// </summary>
        public static void Load(object view, Type callingType)
        {
            var xaml = FindXaml(callingType);
            var ignorable = new HashSet<string>();
            foreach (var prefix in ((string)xaml.Attribute(XName.Get("Ignorable", McNs)) ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var ns = xaml.GetNamespaceOfPrefix(prefix);
                if (ns != null)
                    ignorable.Add(ns.NamespaceName);
            }
            var scope = new Dictionary<string, object>();
            if (view is Element element)
                element.NameScope = scope;
            var loader = new XamlLoader(view, callingType.Assembly, ignorable, new List<Dictionary<string, object>> { scope }, new List<object>());
            loader.Fill(view, xaml);
            loader.RunDeferred();
        }

        static XElement FindXaml(Type callingType)
        {
            var asm = callingType.Assembly;
            Dictionary<string, XElement> map;
            lock (xamlByClass)
            {
                if (!xamlByClass.TryGetValue(asm, out map))
                {
                    map = new Dictionary<string, XElement>();
                    foreach (var name in asm.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                    {
                        using (var stream = asm.GetManifestResourceStream(name))
                        {
                            var rootElement = XDocument.Load(stream).Root;
                            var cls = (string)rootElement.Attribute(XName.Get("Class", XNs));
                            if (cls != null)
                                map[cls] = rootElement;
                        }
                    }
                    xamlByClass[asm] = map;
                }
            }
            if (!map.TryGetValue(callingType.FullName, out var xaml))
                throw new InvalidOperationException("No embedded XAML resource has x:Class=\"" + callingType.FullName + "\"");
            return xaml;
        }

        void RunDeferred()
        {
            foreach (var action in deferred)
                action();
            deferred.Clear();
        }

        // ---- elements ----

        object Build(XElement element)
        {
            // Only the Forms namespace and clr-namespace URIs map to types here, so x: language
            // elements such as x:String, x:Int32 or x:Array fail, though Xamarin.Forms accepts
            // them.
            var type = ResolveType(element.Name.NamespaceName, element.Name.LocalName)
                ?? throw new InvalidOperationException("XAML: type " + element.Name + " not found");
            if (type == typeof(DataTemplate))
                return BuildTemplate(element);
            var obj = Activator.CreateInstance(type);
            Fill(obj, element);
            return obj;
        }

        void Fill(object obj, XElement element)
        {
            parents.Add(obj);
            foreach (var attribute in element.Attributes())
                ApplyAttribute(obj, element, attribute);
            foreach (var child in element.Elements())
            {
                if (ignorable.Contains(child.Name.NamespaceName))
                    continue;
                var dot = child.Name.LocalName.IndexOf('.');
                if (dot > 0)
                {
                    foreach (var valueElement in child.Elements().Where(e => !ignorable.Contains(e.Name.NamespaceName)))
                        AssignElement(obj, child.Name.LocalName.Substring(dot + 1), Build(valueElement), valueElement);
                }
                else
                {
                    var value = Build(child);
                    if (obj is ResourceDictionary dictionary)
                        dictionary.Add(Key(child), value);
                    else
                        AssignElement(obj, ContentProperty(obj.GetType())
                            ?? throw new InvalidOperationException("XAML: " + obj.GetType() + " has no content property"), value, child);
                }
            }
            parents.RemoveAt(parents.Count - 1);
        }

        // A DataTemplate builds its body anew for every CreateContent, with its own name scope on the body's root.
        object BuildTemplate(XElement element)
        {
            var body = element.Elements().FirstOrDefault(e => !ignorable.Contains(e.Name.NamespaceName));
            var outerParents = new List<object>(parents);
            var template = new DataTemplate(() =>
            {
                if (body == null)
                    return null;
                var scope = new Dictionary<string, object>();
                var loader = new XamlLoader(root, assembly, ignorable, new[] { scope }.Concat(scopes).ToList(), new List<object>(outerParents));
                var content = loader.Build(body);
                if (content is Element contentElement)
                    contentElement.NameScope = scope;
                loader.RunDeferred();
                return content;
            });
            foreach (var attribute in element.Attributes())
                ApplyAttribute(template, element, attribute);
            return template;
        }

        /// <summary>
        /// Every entry needs an x:Key here; Xamarin.Forms also accepts a Style without one, adding
        /// it as an implicit style for its TargetType.
        /// </summary>
        static string Key(XElement element) =>
            (string)element.Attribute(XName.Get("Key", XNs)) ?? throw new InvalidOperationException("XAML: resource " + element.Name + " has no x:Key");

        static string ContentProperty(Type type) => type.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;

        // Property element or content: set the value when the property takes it, else add it to the property's collection.
        void AssignElement(object obj, string name, object value, XElement valueElement)
        {
            var property = FindProperty(obj.GetType(), name);
            if (property == null)
                throw new InvalidOperationException("XAML: no property " + name + " on " + obj.GetType());
            if (value == null || property.PropertyType.IsInstanceOfType(value) && (property.CanWrite || FindBindableProperty(obj.GetType(), name) != null))
            {
                SetMember(obj, name, value);
                return;
            }
            var collection = property.GetValue(obj)
                ?? throw new InvalidOperationException("XAML: " + obj.GetType() + "." + name + " is null and does not take " + value.GetType());
            AddToCollection(collection, value, valueElement);
        }

        static void AddToCollection(object collection, object value, XElement valueElement)
        {
            if (collection is ResourceDictionary dictionary)
            {
                dictionary.Add(Key(valueElement), value);
                return;
            }
            if (collection is IList list)
            {
                list.Add(value);
                return;
            }
            var type = collection.GetType();
            var add = type.GetMethods().Concat(type.GetInterfaces().SelectMany(i => i.GetMethods()))
                .FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(value))
                ?? throw new InvalidOperationException("XAML: cannot add " + value.GetType() + " to " + type);
            add.Invoke(collection, new[] { value });
        }

        // ---- attributes ----

        void ApplyAttribute(object obj, XElement element, XAttribute attribute)
        {
            var ns = attribute.Name.NamespaceName;
            if (attribute.IsNamespaceDeclaration || ns == McNs || ignorable.Contains(ns))
                return;
            if (ns == XNs)
            {
                if (attribute.Name.LocalName == "Name")
                    scopes[0][attribute.Value] = obj;
                return; // x:Class, x:Key, x:FieldModifier
            }
            var name = attribute.Name.LocalName;
            var dot = name.IndexOf('.');
            if (dot < 0 && TryEvent(obj, name, attribute.Value))
                return;
            Action<object> set;
            if (dot > 0)
            {
                var owner = ResolveType(ns == "" ? element.GetDefaultNamespace().NamespaceName : ns, name.Substring(0, dot))
                    ?? throw new InvalidOperationException("XAML: type of " + name + " not found");
                set = value => SetAttached(obj, owner, name.Substring(dot + 1), value);
            }
            else
                set = value => SetMember(obj, name, value);
            current = element;
            try
            {
                set(Value(attribute.Value));
            }
            catch (UnresolvedReference)
            {
                // {x:Reference} to a name that comes later in the file: apply once the whole tree is built.
                var later = new List<object>(parents);
                deferred.Add(() =>
                {
                    var saved = parents;
                    parents = later;
                    current = element;
                    set(Value(attribute.Value));
                    parents = saved;
                });
            }
        }

        bool TryEvent(object obj, string name, string handler)
        {
            var ev = obj.GetType().GetEvent(name, BindingFlags.Instance | BindingFlags.Public);
            if (ev == null)
                return false;
            MethodInfo method = null;
            for (var t = root.GetType(); method == null && t != null; t = t.BaseType)
                method = t.GetMethods(AnyInstance).FirstOrDefault(m => m.Name == handler);
            if (method == null)
                throw new InvalidOperationException("XAML: no method " + handler + " on " + root.GetType() + " for event " + name);
            var handlerDelegate = method.IsStatic
                ? Delegate.CreateDelegate(ev.EventHandlerType, method)
                : Delegate.CreateDelegate(ev.EventHandlerType, root, method);
            ev.GetAddMethod(true).Invoke(obj, new object[] { handlerDelegate });
            return true;
        }

        internal void SetMember(object obj, string name, object value)
        {
            var type = obj.GetType();
            if (SetBindable(obj, FindBindableProperty(type, name), value))
                return;
            var property = FindProperty(type, name);
            if (property == null || !property.CanWrite)
                throw new InvalidOperationException("XAML: no settable property " + name + " on " + type);
            if (value is BindingBase)
                throw new InvalidOperationException("XAML: " + type + "." + name + " is not a bindable property");
            property.SetValue(obj, Convert(value, property.PropertyType, obj));
        }

        static bool SetBindable(object obj, BindableProperty bindable, object value)
        {
            if (bindable == null || !(obj is BindableObject bindableObject))
                return false;
            if (value is BindingBase binding)
                bindableObject.SetBinding(bindable, binding);
            else
                bindableObject.SetValue(bindable, Convert(value, bindable.ReturnType, obj));
            return true;
        }

        static void SetAttached(object obj, Type owner, string name, object value)
        {
            if (SetBindable(obj, StaticMember(owner, name + "Property") as BindableProperty, value))
                return;
            var setter = owner.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2)
                ?? throw new InvalidOperationException("XAML: no attached property " + owner.Name + "." + name);
            setter.Invoke(null, new[] { obj, Convert(value, setter.GetParameters()[1].ParameterType, obj) });
        }

        static BindableProperty FindBindableProperty(Type type, string name) => StaticMember(type, name + "Property") as BindableProperty;

        // Walks from the most derived type so that members hidden with `new` resolve to the derived one.
        static object StaticMember(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field.GetValue(null);
                var property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (property != null)
                    return property.GetValue(null);
            }
            return null;
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).FirstOrDefault(p => p.Name == name);
                if (property != null)
                    return property;
            }
            return null;
        }

        // ---- values ----

        static object Convert(object value, Type type, object target)
        {
            if (!(value is string text) || type == typeof(string) || type == typeof(object))
                return value;
            text = text.Trim();
            type = Nullable.GetUnderlyingType(type) ?? type;
            var invariant = CultureInfo.InvariantCulture;
            if (type.IsEnum)
                return Enum.Parse(type, text, true); // "OnHold, OnDragIndicator" gives the flags combined
            if (type == typeof(bool))
                return bool.Parse(text);
            // In this stub any double-typed property accepts a NamedSize name such as Large, not
            // only font sizes as with Xamarin.Forms' FontSizeConverter.
            if (type == typeof(double) && !double.TryParse(text, NumberStyles.Float, invariant, out _) && Enum.TryParse(text, true, out NamedSize named))
                return Device.GetNamedSize(named, target.GetType());
            if (type.IsPrimitive || type == typeof(decimal))
                return System.Convert.ChangeType(text, type, invariant);
            if (type == typeof(Color) && text.StartsWith("#"))
                return HexColor(text);
            if (type == typeof(Thickness))
            {
                var n = Numbers(text);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(GridLength))
            {
                if (text.Equals("Auto", StringComparison.OrdinalIgnoreCase))
                    return new GridLength(1, GridUnitType.Auto);
                if (text.EndsWith("*"))
                    return new GridLength(text.Length == 1 ? 1 : double.Parse(text.TrimEnd('*'), invariant), GridUnitType.Star);
                return new GridLength(double.Parse(text, invariant));
            }
            if (type == typeof(Rectangle))
            {
                var n = Numbers(text);
                return new Rectangle(n[0], n[1], n[2], n[3]);
            }
            // Named values: LayoutOptions.Center, Color.DodgerBlue, Keyboard.Numeric ...
            var member = type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == type).Select(f => (f.Name, Get: (Func<object>)(() => f.GetValue(null))))
                .Concat(type.GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == type).Select(p => (p.Name, Get: (Func<object>)(() => p.GetValue(null)))))
                .FirstOrDefault(m => string.Equals(m.Name, text, StringComparison.OrdinalIgnoreCase));
            if (member.Get != null)
                return member.Get();
            // After named static members, a static Parse(string) and then a System.ComponentModel
            // converter decide here; Xamarin.Forms instead relies on its own TypeConverter
            // attributes on types and properties, so a converter declared on a property is not
            // used by this stub.
            var parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null)
                return parse.Invoke(null, new object[] { text });
            var converter = TypeDescriptor.GetConverter(type);
            if (converter.CanConvertFrom(typeof(string)))
                return converter.ConvertFromInvariantString(text);
            throw new InvalidOperationException("XAML: cannot convert \"" + text + "\" to " + type);
        }

        static double[] Numbers(string text) =>
            text.Split(',').Select(s => double.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();

        static Color HexColor(string text)
        {
            var hex = text.Substring(1);
            if (hex.Length <= 4) // #RGB / #ARGB: each digit doubled
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            if (hex.Length == 6)
                hex = "FF" + hex;
            var argb = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new Color(((argb >> 16) & 0xFF) / 255.0, ((argb >> 8) & 0xFF) / 255.0, (argb & 0xFF) / 255.0, (argb >> 24) / 255.0);
        }

        // ---- markup extensions ----

        object Value(string text)
        {
            if (text.StartsWith("{}"))
                return text.Substring(2);
            if (!text.StartsWith("{"))
                return text;
            var i = 1;
            return Extension(text, ref i);
        }

        // text[i] follows the '{'; on return i is past the matching '}'.
        object Extension(string text, ref int i)
        {
            var start = i;
            while (i < text.Length && !char.IsWhiteSpace(text[i]) && text[i] != '}')
                i++;
            var typeName = text.Substring(start, i - start);
            var positional = new List<object>();
            var named = new List<KeyValuePair<string, object>>();
            while (i < text.Length && text[i] != '}')
            {
                if (text[i] == ',' || char.IsWhiteSpace(text[i]))
                {
                    i++;
                    continue;
                }
                var value = Argument(text, ref i);
                if (i < text.Length && text[i] == '=')
                {
                    i++;
                    named.Add(new KeyValuePair<string, object>(((string)value).Trim(), Argument(text, ref i)));
                }
                else
                    positional.Add(value);
            }
            i++;
            return ProvideValue(typeName, positional, named);
        }

        object Argument(string text, ref int i)
        {
            while (char.IsWhiteSpace(text[i]))
                i++;
            if (text[i] == '{')
            {
                i++;
                return Extension(text, ref i);
            }
            if (text[i] == '\'')
            {
                var end = text.IndexOf('\'', i + 1);
                var quoted = text.Substring(i + 1, end - i - 1);
                i = end + 1;
                return quoted;
            }
            var start = i;
            while (i < text.Length && text[i] != ',' && text[i] != '}' && text[i] != '=')
                i++;
            return text.Substring(start, i - start).Trim();
        }

        object ProvideValue(string typeName, List<object> positional, List<KeyValuePair<string, object>> named)
        {
            var colon = typeName.IndexOf(':');
            var ns = colon < 0 ? current.GetDefaultNamespace() : current.GetNamespaceOfPrefix(typeName.Substring(0, colon));
            var name = typeName.Substring(colon + 1);
            object Arg(string argName) => named.Where(a => a.Key == argName).Select(a => a.Value).FirstOrDefault() ?? positional.FirstOrDefault();

            if (ns?.NamespaceName == XNs && name == "Reference")
                return Reference((string)Arg("Name"));
            if (ns?.NamespaceName == FormsNs && name == "StaticResource")
                return Resource((string)Arg("Key"));
            if (ns?.NamespaceName == FormsNs && name == "Binding")
            {
                var binding = new Binding((string)Arg("Path") ?? ".");
                foreach (var argument in named.Where(a => a.Key != "Path"))
                    SetMember(binding, argument.Key, argument.Value);
                return binding;
            }
            // Of the x: markup extensions only x:Reference is handled; x:Static, x:Type, x:Null
            // and x:Array reach ResolveType, which maps no x: type, and throw, whereas
            // Xamarin.Forms supports them.
            var type = (ns == null ? null : ResolveType(ns.NamespaceName, name + "Extension") ?? ResolveType(ns.NamespaceName, name))
                ?? throw new InvalidOperationException("XAML: markup extension " + typeName + " not found");
            var extension = Activator.CreateInstance(type);
            if (positional.Count > 0)
                SetMember(extension, ContentProperty(type) ?? throw new InvalidOperationException("XAML: " + type + " has no content property"), positional[0]);
            foreach (var argument in named)
                SetMember(extension, argument.Key, argument.Value);
            // The extension gets a null service provider here, unlike Xamarin.Forms, which passes
            // one carrying the target object, property and root; an extension that asks it for
            // services fails.
            return ((IMarkupExtension)extension).ProvideValue(null);
        }

        class UnresolvedReference : Exception
        {
            public UnresolvedReference(string name) : base("XAML: x:Reference " + name + " not found")
            {
            }
        }

        object Reference(string name)
        {
            foreach (var scope in scopes)
            {
                if (scope.TryGetValue(name, out var value))
                    return value;
            }
            throw new UnresolvedReference(name);
        }

        // The element, its ancestors as built so far (and, for a template body, where the template was declared), then the Application.
        object Resource(string key)
        {
            for (var k = parents.Count - 1; k >= 0; k--)
            {
                var dictionary = parents[k] as ResourceDictionary ?? (parents[k] as VisualElement)?.Resources;
                if (dictionary != null && dictionary.TryGetValue(key, out var value))
                    return value;
            }
            object appValue = null;
            if (Application.Current?.Resources?.TryGetValue(key, out appValue) == true)
                return appValue;
            throw new InvalidOperationException("XAML: StaticResource not found for key " + key);
        }

        // ---- types ----

        Type ResolveType(string ns, string name)
        {
            string fullName;
            if (ns == FormsNs)
                fullName = "Xamarin.Forms." + name;
            else if (ns.StartsWith("clr-namespace:"))
                fullName = ns.Substring(14).Split(';')[0].Trim() + "." + name; // the assembly= part is ignored: stand-ins are named differently
            else
                return null;
            lock (types)
            {
                if (types.TryGetValue(fullName, out var known))
                    return known;
                var type = typeof(Element).Assembly.GetType(fullName) ?? Search(fullName);
                if (type == null)
                {
                    LoadReferences();
                    type = Search(fullName);
                }
                types[fullName] = type;
                return type;
            }
        }

        static Type Search(string fullName) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);

        // Loads the calling assembly's references, and the assemblies beside it (a reference the compiler dropped because only XAML uses it).
        void LoadReferences()
        {
            if (!probed.Add(assembly.FullName))
                return;
            foreach (var reference in assembly.GetReferencedAssemblies())
            {
                try
                {
                    Assembly.Load(reference);
                }
                catch (Exception)
                {
                }
            }
            var dir = string.IsNullOrEmpty(assembly.Location) ? null : Path.GetDirectoryName(assembly.Location);
            if (dir == null)
                return;
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            foreach (var file in Directory.GetFiles(dir, "*.dll").Where(f => !loaded.Contains(Path.GetFileNameWithoutExtension(f))))
            {
                try
                {
                    Assembly.Load(AssemblyName.GetAssemblyName(file));
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
