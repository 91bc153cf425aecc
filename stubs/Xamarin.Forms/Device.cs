// Stand-in for Xamarin.Forms (not served here): Device, DependencyService and the hooks the console head uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        /// <summary>
        /// RuntimePlatform is fixed to Android in this stub, whereas Xamarin.Forms reports the
        /// platform the app is actually running on.
        /// </summary>
        public static string RuntimePlatform => Android;

        /// <summary>
        /// Named sizes are fixed numbers here and the element type is ignored, whereas
        /// Xamarin.Forms asks the platform and can give different sizes per platform and element
        /// type.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                default:
                    return 14;
            }
        }

        /// <summary>
        /// This stub does nothing with the URI, whereas Xamarin.Forms hands it to the platform to
        /// open.
        /// </summary>
        public static void OpenUri(Uri uri)
        {
        }

        /// <summary>
        /// With no MainThread set, the action runs at once on the calling thread, whereas
        /// Xamarin.Forms always queues it to the UI thread.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (DeviceHost.MainThread == null)
            {
                action();
            }
            else
            {
                DeviceHost.MainThread.Post(_ => action(), null);
            }
        }
    }

    public static class DependencyService
    {
        static readonly List<Type> implementations = new List<Type>();
        static readonly Dictionary<Type, Type> interfaces = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static void Register<T>() where T : class
        {
            lock (instances)
            {
                implementations.Add(typeof(T));
            }
        }

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (instances)
            {
                interfaces[typeof(T)] = typeof(TImpl);
            }
        }

        /// <summary>
        /// Only types added through Register are found here, whereas Xamarin.Forms also picks up
        /// implementations declared with the Dependency assembly attribute and accepts a fetch
        /// target; this stub always hands out one shared instance per type.
        /// </summary>
        public static T Get<T>() where T : class
        {
            lock (instances)
            {
                if (!interfaces.TryGetValue(typeof(T), out Type type))
                {
                    type = implementations.LastOrDefault(t => typeof(T).IsAssignableFrom(t));
                }
                if (type == null)
                {
                    return null;
                }
                if (!instances.TryGetValue(type, out object instance))
                {
                    instances[type] = instance = Activator.CreateInstance(type);
                }
                return (T)instance;
            }
        }
    }

    // What the Android/iOS platform would be: the console head sets these.
    public static class DeviceHost
    {
        static readonly Dictionary<string, Func<PlatformEffect>> effects = new Dictionary<string, Func<PlatformEffect>>();

        public static Func<Page, string, string, string, string, Task<bool>> AlertHandler;
        public static string PropertiesFile;
        public static Size ScreenSize;
        public static SynchronizationContext MainThread;
        public static VisualElement Focused;            // the element that has the keyboard

        public static void RegisterEffect(string effectId, Func<PlatformEffect> factory)
        {
            effects[effectId] = factory;
        }

        public static void Show(Page page)
        {
            if (ScreenSize.Width > 0 && ScreenSize.Height > 0)
            {
                page.Layout(new Rectangle(0, 0, ScreenSize.Width, ScreenSize.Height));
            }
            page.IsShown = true;
            AttachEffects(page);
            page.SendAppearing();
        }

        internal static Task<bool> Alert(Page page, string title, string message, string accept, string cancel) =>
            AlertHandler?.Invoke(page, title, message, accept, cancel) ?? Task.FromResult(false);

        // An element joining a tree that is already on screen gets its effects attached.
        internal static void OnParentSet(Element element)
        {
            for (Element e = element.Parent; e != null; e = e.Parent)
            {
                if (e is Page page)
                {
                    if (page.IsShown && !(element is Page))
                    {
                        AttachEffects(element);
                    }
                    return;
                }
            }
        }

        static void AttachEffects(Element element)
        {
            foreach (Effect effect in element.Effects.Where(e => !e.IsAttached).ToList())
            {
                effect.IsAttached = true;
                effect.Element = element;
                Effect platform = effect;
                if (effect is RoutingEffect routing)
                {
                    platform = effects.TryGetValue(routing.EffectId, out Func<PlatformEffect> factory) ? factory() : null;
                }
                if (platform != null)
                {
                    platform.Element = element;
                    platform.OnAttached();
                }
            }
            foreach (Element child in element.LogicalChildren.Where(c => c != null).ToList())
            {
                if (child is Page childPage)
                {
                    childPage.IsShown = true;
                }
                AttachEffects(child);
            }
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public static class TemplateUtilities
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class iOS
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
    public static class TabbedPage
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty =
            BindableProperty.Create("UseSafeArea", typeof(bool), typeof(Xamarin.Forms.Page), false);
    }
}
