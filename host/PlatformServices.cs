/*
 * Registers the platform half of the app's dependency services for the console head, using the
 * HeadOptions given at start-up. Register stores those options in a static field before it
 * registers anything. ScreenSizeInches and ConnectionInfo read that field each time they are
 * called, so they answer from the options instead of from real hardware. The other services decode
 * images with SkiaSharp, report the app assembly's version, set the culture and look up the camera
 * torch, and a ViewLifecycleEffect is resolved to a platform effect that reports the load.
 */
using System.Globalization;
using System.Linq;
using GoogleVisionBarCodeScanner;
using IxreVo;
using SkiaSharp;
using Xamarin.Forms;

namespace Dashboards.Host
{
    /// <summary>The platform half of the app's dependency services, as the Android project registers them.</summary>
    static class PlatformServices
    {
        /// <summary>
        /// Starts as default options, so the services still answer if Register has not been called
        /// yet.
        /// </summary>
        internal static HeadOptions Options = new HeadOptions();

        public static void Register(HeadOptions options)
        {
            Options = options;
            DependencyService.Register<ILocalize, Localize>();
            DependencyService.Register<IBuildVersion, BuildVersion>();
            DependencyService.Register<IScreenSizeInches, ScreenSizeInches>();
            DependencyService.Register<IConnectionInfo, ConnectionInfo>();
            DependencyService.Register<IImageDimensions, ImageDimensions>();
            DependencyService.Register<ICheckFlashlight, CheckFlashlight>();
            // The name must match the one the shared ViewLifecycleEffect resolves by, or the
            // effect never attaches.
            DeviceHost.RegisterEffect("IxreVo.ViewLifecycleEffect", () => new LifecyclePlatformEffect());
        }
    }

    class Localize : ILocalize
    {
        public void SetLocale(CultureInfo ci)
        {
            // Sets both the current-thread and the default-thread cultures, so threads started
            // later also use the new locale.
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = ci;
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = ci;
        }
    }

    class BuildVersion : IBuildVersion
    {
        /// <summary>
        /// ToString(3) keeps major.minor.build, for example 1.4.2; the service manager builds its
        /// EULA key from this string.
        /// </summary>
        public string GetVersion() => typeof(NavigationScreen).Assembly.GetName().Version.ToString(3);
    }

    class ScreenSizeInches : IScreenSizeInches
    {
        /// <summary>
        /// A tablet head reports 10.1 inches and any other head reports 5.5.
        /// </summary>
        public double GetScreenSizeInches() => PlatformServices.Options.Tablet ? 10.1 : 5.5;
    }

    class ConnectionInfo : IConnectionInfo
    {
        public string GetCurrentWiFiSSID() => PlatformServices.Options.Ssid;
    }

    class ImageDimensions : IImageDimensions
    {
        public double GetWidth(byte[] bytes)
        {
            // Each call decodes the whole image again, so GetWidth and GetHeight together decode
            // it twice.
            using (var bitmap = SKBitmap.Decode(bytes))
                return bitmap.Width;
        }

        public double GetHeight(byte[] bytes)
        {
            using (var bitmap = SKBitmap.Decode(bytes))
                return bitmap.Height;
        }
    }

    class CheckFlashlight : ICheckFlashlight
    {
        public bool hasFlashlight() => Camera.HasTorch;
    }

    /// <summary>Raises ViewLifecycleEffect.Loaded when the view is attached.</summary>
    class LifecyclePlatformEffect : PlatformEffect
    {
        /// <summary>
        /// Only the first ViewLifecycleEffect on the element is told that the element loaded.
        /// </summary>
        protected override void OnAttached() => Element.Effects.OfType<ViewLifecycleEffect>().FirstOrDefault()?.OnLoaded(Element);

        protected override void OnDetached()
        {
        }
    }
}
