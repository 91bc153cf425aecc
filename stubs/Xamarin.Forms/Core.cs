// Stand-in for Xamarin.Forms (not served here): bindable objects, properties and bindings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate bool ValidateValueDelegate(BindableObject bindable, object value);

    public sealed class BindableProperty
    {
        BindableProperty()
        {
        }

        public Type ReturnType { get; private set; }
        internal string PropertyName;
        internal object DefaultValue;
        internal BindingMode DefaultBindingMode;
        internal ValidateValueDelegate ValidateValue;
        internal BindingPropertyChangedDelegate PropertyChanged;

        /// <summary>
        /// Takes no propertyChanging, coerceValue or defaultValueCreator callbacks, which
        /// Xamarin.Forms's Create also accepts.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null)
        {
            if (defaultValue == null && returnType.IsValueType)
            {
                defaultValue = Activator.CreateInstance(returnType);
            }
            return new BindableProperty
            {
                PropertyName = propertyName,
                ReturnType = returnType,
                DefaultValue = ConvertTo(defaultValue, returnType),
                DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode,
                ValidateValue = validateValue,
                PropertyChanged = propertyChanged
            };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null)
        {
            return Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged);
        }

        // Numeric widening/narrowing, ToString for string targets and implicit operators (double -> Thickness/GridLength).
        internal static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string))
            {
                return value.ToString();
            }
            if (target.IsEnum && value is string s)
            {
                return Enum.Parse(target, s);
            }
            MethodInfo op = target.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == target && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (op != null)
            {
                return op.Invoke(null, new[] { value });
            }
            if (value is IConvertible && (target.IsPrimitive || target.IsEnum || target == typeof(decimal)))
            {
                try
                {
                    return target.IsEnum ? Enum.ToObject(target, value) : System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                }
            }
            return value;
        }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, BindingExpression> bindings = new Dictionary<BindableProperty, BindingExpression>();
        object bindingContext;
        bool bindingContextSetLocally;

        /// <summary>
        /// Only PropertyChanged exists here; Xamarin.Forms also raises PropertyChanging before a
        /// value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => bindingContext;
            set
            {
                bindingContextSetLocally = true;
                ApplyBindingContext(value);
            }
        }

        internal static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (!bindable.bindingContextSetLocally)
            {
                bindable.ApplyBindingContext(value);
            }
        }

        void ApplyBindingContext(object value)
        {
            if (ReferenceEquals(value, bindingContext))
            {
                return;
            }
            bindingContext = value;
            foreach (BindingExpression expression in bindings.Values.ToList())
            {
                expression.Apply();
            }
            OnBindingContextChanged();
            OnPropertyChanged(nameof(BindingContext));
        }

        protected virtual void OnBindingContextChanged()
        {
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public object GetValue(BindableProperty property)
        {
            return values.TryGetValue(property, out object value) ? value : property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (bindings.TryGetValue(property, out BindingExpression expression) && !expression.WritesBack)
            {
                RemoveBinding(property);
                expression = null;
            }
            if (SetValueCore(property, value))
            {
                expression?.WriteBack();
            }
        }

        internal bool SetValueCore(BindableProperty property, object value)
        {
            value = BindableProperty.ConvertTo(value, property.ReturnType);
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
            {
                throw new ArgumentException("Value is an invalid value for " + property.PropertyName, nameof(value));
            }
            object old = GetValue(property);
            if (Equals(old, value))
            {
                values[property] = value;
                return false;
            }
            values[property] = value;
            property.PropertyChanged?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
            return true;
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            RemoveBinding(targetProperty);
            // Any BindingBase other than Binding fails this cast, whereas Xamarin.Forms also
            // applies other kinds such as TemplateBinding.
            var expression = new BindingExpression((Binding)binding, this, targetProperty);
            bindings[targetProperty] = expression;
            expression.Apply();
        }

        internal void RemoveBinding(BindableProperty property)
        {
            if (bindings.TryGetValue(property, out BindingExpression expression))
            {
                bindings.Remove(property);
                expression.Unsubscribe();
            }
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default)
        {
            self.SetBinding(targetProperty, new Binding(path, mode));
        }
    }

    /// <summary>
    /// Lacks FallbackValue and TargetNullValue, which Xamarin.Forms's BindingBase has.
    /// </summary>
    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public Binding()
        {
        }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; } = ".";
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    // One binding applied to one target property: resolves the path, listens along it, writes back.
    sealed class BindingExpression
    {
        readonly Binding binding;
        readonly BindableObject target;
        readonly BindableProperty property;
        readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> subscriptions =
            new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        readonly List<(string Name, string Key)> parts = new List<(string, string)>();
        bool applying;

        public BindingExpression(Binding binding, BindableObject target, BindableProperty property)
        {
            this.binding = binding;
            this.target = target;
            this.property = property;
            string path = (binding.Path ?? ".").Trim();
            foreach (string segment in path == "." || path == "" ? new string[0] : path.Split('.'))
            {
                int bracket = segment.IndexOf('[');
                if (bracket < 0)
                {
                    parts.Add((segment.Trim(), null));
                    continue;
                }
                if (bracket > 0)
                {
                    parts.Add((segment.Substring(0, bracket).Trim(), null));
                }
                parts.Add((null, segment.Substring(bracket + 1, segment.IndexOf(']') - bracket - 1).Trim()));
            }
        }

        BindingMode Mode => binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;
        public bool WritesBack => Mode == BindingMode.TwoWay || Mode == BindingMode.OneWayToSource;
        object Root => binding.Source ?? target.BindingContext;

        public void Apply()
        {
            Unsubscribe();
            object current = Root;
            bool resolved = parts.Count == 0 || current != null;
            for (int i = 0; i < parts.Count && resolved; i++)
            {
                Subscribe(current, parts[i]);
                resolved = TryGet(current, parts[i], out current) && (current != null || i == parts.Count - 1);
            }
            if (Mode == BindingMode.OneWayToSource)
            {
                WriteBack();
                return;
            }
            // An unresolved path leaves the target's current value in place here; Xamarin.Forms
            // sets the binding's FallbackValue or else the property's default.
            if (!resolved)
            {
                return;
            }
            object value = current;
            if (binding.Converter != null)
            {
                value = binding.Converter.Convert(value, property.ReturnType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            }
            if (binding.StringFormat != null)
            {
                value = string.Format(binding.StringFormat, value);
            }
            applying = true;
            try
            {
                target.SetValueCore(property, value);
            }
            finally
            {
                applying = false;
            }
        }

        public void WriteBack()
        {
            if (applying || parts.Count == 0)
            {
                return;
            }
            object current = Root;
            for (int i = 0; i < parts.Count - 1; i++)
            {
                if (current == null || !TryGet(current, parts[i], out current))
                {
                    return;
                }
            }
            if (current == null)
            {
                return;
            }
            var last = parts[parts.Count - 1];
            PropertyInfo info = Member(current, last);
            if (info == null || !info.CanWrite)
            {
                return;
            }
            object value = target.GetValue(property);
            if (binding.Converter != null)
            {
                value = binding.Converter.ConvertBack(value, info.PropertyType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            }
            value = BindableProperty.ConvertTo(value, info.PropertyType);
            applying = true;
            try
            {
                info.SetValue(current, value, last.Key == null ? null : new[] { IndexKey(info, last.Key) });
            }
            catch (Exception)
            {
            }
            finally
            {
                applying = false;
            }
        }

        static PropertyInfo Member(object source, (string Name, string Key) part)
        {
            if (part.Key == null)
            {
                return source.GetType().GetProperty(part.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy)
                    ?? source.GetType().GetProperties().FirstOrDefault(p => p.Name == part.Name && p.GetIndexParameters().Length == 0);
            }
            PropertyInfo[] indexers = source.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 1).ToArray();
            return indexers.FirstOrDefault(p => p.GetIndexParameters()[0].ParameterType == typeof(string))
                ?? indexers.FirstOrDefault(p => p.GetIndexParameters()[0].ParameterType == typeof(int) && int.TryParse(part.Key, out _))
                ?? indexers.FirstOrDefault(p => p.GetIndexParameters()[0].ParameterType == typeof(object));
        }

        static object IndexKey(PropertyInfo indexer, string key) =>
            indexer.GetIndexParameters()[0].ParameterType == typeof(int) ? (object)int.Parse(key, CultureInfo.InvariantCulture) : key;

        static bool TryGet(object source, (string Name, string Key) part, out object value)
        {
            value = null;
            PropertyInfo info = Member(source, part);
            if (info == null || !info.CanRead)
            {
                return false;
            }
            try
            {
                value = info.GetValue(source, part.Key == null ? null : new[] { IndexKey(info, part.Key) });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        void Subscribe(object source, (string Name, string Key) part)
        {
            if (!(source is INotifyPropertyChanged notifier))
            {
                return;
            }
            PropertyChangedEventHandler handler = (sender, e) =>
            {
                string name = e.PropertyName;
                if (applying || !(string.IsNullOrEmpty(name) || name == part.Name
                    || (part.Key != null && (name == "Item[]" || name == "Item" || name == "[" + part.Key + "]" || name == part.Key))))
                {
                    return;
                }
                if (ReferenceEquals(sender, target) && name == property.PropertyName)
                {
                    return;
                }
                Apply();
            };
            // The handler is held strongly until Unsubscribe, so the source keeps this expression
            // alive; Xamarin.Forms listens through weak proxies instead.
            notifier.PropertyChanged += handler;
            subscriptions.Add((notifier, handler));
        }

        public void Unsubscribe()
        {
            foreach (var (source, handler) in subscriptions)
            {
                source.PropertyChanged -= handler;
            }
            subscriptions.Clear();
        }
    }

    public sealed class Command : ICommand
    {
        readonly Action<object> execute;

        /// <summary>
        /// Only a parameterless action is taken here; Xamarin.Forms also accepts
        /// Action&lt;object&gt; and a canExecute predicate.
        /// </summary>
        public Command(Action execute)
        {
            this.execute = _ => execute();
        }

        /// <summary>
        /// Handlers are discarded and there is no ChangeCanExecute, so this never fires, and
        /// CanExecute below is always true; Xamarin.Forms's Command raises this event and asks its
        /// predicate.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute(parameter);
    }
}
