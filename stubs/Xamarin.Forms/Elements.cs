// Stand-in for Xamarin.Forms (not served here): the element tree, visual elements, views, effects, gestures, templates, resources.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Xamarin.Forms
{
    public abstract class Element : BindableObject
    {
        Element parent;

        public Element Parent
        {
            get => parent;
            set
            {
                if (parent == value)
                {
                    return;
                }
                parent = value;
                if (value != null)
                {
                    SetInheritedBindingContext(this, value.BindingContext);
                    DeviceHost.OnParentSet(this);
                }
            }
        }

        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        public Dictionary<string, object> NameScope { get; set; }

        public IList<Effect> Effects { get; } = new List<Effect>();

        public object FindByName(string name)
        {
            for (Element element = this; element != null; element = element.Parent)
            {
                if (element.NameScope != null && element.NameScope.TryGetValue(name, out object value))
                {
                    return value;
                }
            }
            return null;
        }

        protected override void OnBindingContextChanged()
        {
            foreach (Element child in LogicalChildren.Where(c => c != null).ToList())
            {
                SetInheritedBindingContext(child, BindingContext);
            }
            base.OnBindingContextChanged();
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => element.FindByName(name) is T value ? value : default(T);
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create("Opacity", typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create("InputTransparent", typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create("WidthRequest", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create("HeightRequest", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create("MinimumHeightRequest", typeof(double), typeof(VisualElement), -1d);

        ResourceDictionary resources;

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public double Opacity
        {
            get => (double)GetValue(OpacityProperty);
            set => SetValue(OpacityProperty, value);
        }

        public bool InputTransparent
        {
            get => (bool)GetValue(InputTransparentProperty);
            set => SetValue(InputTransparentProperty, value);
        }

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        public double WidthRequest
        {
            get => (double)GetValue(WidthRequestProperty);
            set => SetValue(WidthRequestProperty, value);
        }

        public double HeightRequest
        {
            get => (double)GetValue(HeightRequestProperty);
            set => SetValue(HeightRequestProperty, value);
        }

        public double MinimumHeightRequest
        {
            get => (double)GetValue(MinimumHeightRequestProperty);
            set => SetValue(MinimumHeightRequestProperty, value);
        }

        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary());
            set => resources = value;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Width { get; private set; } = -1;
        public double Height { get; private set; } = -1;
        public Rectangle Bounds => new Rectangle(X, Y, Width, Height);

        public event EventHandler SizeChanged;

        public void Layout(Rectangle bounds)
        {
            bool resized = bounds.Width != Width || bounds.Height != Height;
            X = bounds.X;
            Y = bounds.Y;
            Width = bounds.Width;
            Height = bounds.Height;
            if (resized)
            {
                LayoutContent();
                SizeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        // Page and ContentView pass their bounds on to their content.
        internal virtual void LayoutContent()
        {
        }

        internal void LayoutChild(VisualElement child, Thickness padding)
        {
            if (child != null && Width >= 0 && Height >= 0)
            {
                child.Layout(new Rectangle(padding.Left, padding.Top, Math.Max(0, Width - padding.HorizontalThickness), Math.Max(0, Height - padding.VerticalThickness)));
            }
        }

        /// <summary>
        /// This stub only records the element in DeviceHost.Focused and always returns true,
        /// whereas Xamarin.Forms asks the platform to move focus and returns whether that worked.
        /// </summary>
        public bool Focus()
        {
            DeviceHost.Focused = this;
            return true;
        }

        /// <summary>
        /// Size comes only from WidthRequest and HeightRequest or the given constraint here,
        /// whereas Xamarin.Forms measures the native control.
        /// </summary>
        protected virtual SizeRequest OnMeasure(double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(WidthRequest >= 0 ? WidthRequest : widthConstraint, HeightRequest >= 0 ? HeightRequest : heightConstraint));

        /// <summary>
        /// This stub has an empty body, whereas Xamarin.Forms raises MeasureInvalidated so that
        /// parents lay out again.
        /// </summary>
        protected virtual void InvalidateMeasure()
        {
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create("HorizontalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create("VerticalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create("Margin", typeof(Thickness), typeof(View), default(Thickness));

        public LayoutOptions HorizontalOptions
        {
            get => (LayoutOptions)GetValue(HorizontalOptionsProperty);
            set => SetValue(HorizontalOptionsProperty, value);
        }

        public LayoutOptions VerticalOptions
        {
            get => (LayoutOptions)GetValue(VerticalOptionsProperty);
            set => SetValue(VerticalOptionsProperty, value);
        }

        public Thickness Margin
        {
            get => (Thickness)GetValue(MarginProperty);
            set => SetValue(MarginProperty, value);
        }

        public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();
    }

    public interface IGestureRecognizer : INotifyPropertyChanged
    {
    }

    public sealed class TapGestureRecognizer : Element, IGestureRecognizer
    {
        public event EventHandler Tapped;

        /// <summary>
        /// Only the Tapped event fires here, whereas Xamarin.Forms also runs the recognizer's
        /// Command with its CommandParameter.
        /// </summary>
        public void SendTapped(View sender) => Tapped?.Invoke(sender, EventArgs.Empty);
    }

    public abstract class Effect
    {
        internal bool IsAttached;

        public Element Element { get; internal set; }

        protected internal abstract void OnAttached();

        protected internal abstract void OnDetached();
    }

    public class RoutingEffect : Effect
    {
        protected RoutingEffect(string effectId)
        {
            EffectId = effectId;
        }

        internal string EffectId { get; }

        protected internal sealed override void OnAttached()
        {
        }

        protected internal sealed override void OnDetached()
        {
        }
    }

    public abstract class PlatformEffect : Effect
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class DataTemplate
    {
        public DataTemplate()
        {
        }

        readonly Func<object> loadTemplate;

        public DataTemplate(Func<object> loadTemplate)
        {
            this.loadTemplate = loadTemplate;
        }

        public DataTemplate(Type type)
        {
            loadTemplate = () => Activator.CreateInstance(type);
        }

        /// <summary>
        /// With no template loader set, this stub returns null, whereas Xamarin.Forms throws
        /// InvalidOperationException.
        /// </summary>
        public object CreateContent() => loadTemplate?.Invoke();
    }

    /// <summary>
    /// This is a plain dictionary here, without the merged dictionaries or source loading of
    /// Xamarin.Forms.
    /// </summary>
    public class ResourceDictionary : Dictionary<string, object>
    {
    }
}
