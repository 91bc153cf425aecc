/*
 * Contracts that platform code implements for locale, build version, screen size in inches, the
 * current Wi-Fi name, image dimensions and flashlight presence. LabelSizing and AboutPage resolve
 * theirs through DependencyService.
 */
using System.Globalization;

namespace IxreVo
{
    public interface ILocalize
    {
        void SetLocale(CultureInfo culture);
    }

    public interface IBuildVersion
    {
        string GetVersion();
    }

    public interface IScreenSizeInches
    {
        double GetScreenSizeInches();
    }

    public interface IConnectionInfo
    {
        string GetCurrentWiFiSSID();
    }

    public interface IImageDimensions
    {
        double GetWidth(byte[] imageData);
        double GetHeight(byte[] imageData);
    }

    public interface ICheckFlashlight
    {
        bool hasFlashlight();
    }
}
