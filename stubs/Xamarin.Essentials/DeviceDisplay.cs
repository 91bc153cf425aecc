// Stand-in for Xamarin.Essentials (not served here): the main display, as the head's screen size says.
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public enum DisplayOrientation { Unknown, Portrait, Landscape }

    public struct DisplayInfo
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public double Density { get; set; }
        public DisplayOrientation Orientation { get; set; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                var size = DeviceHost.ScreenSize;
                var orientation = size.Width <= 0 || size.Height <= 0 ? DisplayOrientation.Unknown
                    : size.Height >= size.Width ? DisplayOrientation.Portrait : DisplayOrientation.Landscape;
                // Density is always 1 here; Xamarin.Essentials reports the screen's real pixel
                // density.
                return new DisplayInfo { Width = size.Width, Height = size.Height, Density = 1, Orientation = orientation };
            }
        }
    }
}
