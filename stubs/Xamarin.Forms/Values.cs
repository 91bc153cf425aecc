// Stand-in for Xamarin.Forms (not served here): value types and enums.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    public struct Color
    {
        public Color(double r, double g, double b, double a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public Color(double r, double g, double b) : this(r, g, b, 1)
        {
        }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public static Color FromRgb(int r, int g, int b) => new Color(r / 255.0, g / 255.0, b / 255.0);

        /// <summary>
        /// Malformed hex throws here, from uint.Parse; Xamarin.Forms' FromHex does not throw and
        /// gives Color.Default for unsupported lengths.
        /// </summary>
        public static Color FromHex(string hex)
        {
            hex = hex.TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
            {
                string full = "";
                foreach (char c in hex)
                {
                    full += new string(c, 2);
                }
                hex = full;
            }
            uint v = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            double Part(int shift) => ((v >> shift) & 0xFF) / 255.0;
            return hex.Length == 8 ? new Color(Part(16), Part(8), Part(0), Part(24)) : new Color(Part(16), Part(8), Part(0));
        }

        public static readonly Color Default = new Color(-1, -1, -1, -1);
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Blue = FromRgb(0, 0, 255);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color DodgerBlue = FromRgb(30, 144, 255);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color DimGray = FromRgb(105, 105, 105);
        public static readonly Color LightGray = FromRgb(211, 211, 211);
        public static readonly Color WhiteSmoke = FromRgb(245, 245, 245);
        public static readonly Color Wheat = FromRgb(245, 222, 179);
        public static readonly Color LightGreen = FromRgb(144, 238, 144);
    }

    public struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize)
        {
        }

        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }
        public double HorizontalThickness => Left + Right;
        public double VerticalThickness => Top + Bottom;

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
    }

    public enum GridUnitType
    {
        Absolute,
        Star,
        Auto
    }

    public struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute)
        {
        }

        /// <summary>
        /// The value is not checked here; Xamarin.Forms throws ArgumentException for a negative or
        /// NaN value, and also offers IsAuto, IsStar and IsAbsolute, which this stub lacks.
        /// </summary>
        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);

        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
    }

    public enum LayoutAlignment
    {
        Start,
        Center,
        End,
        Fill
    }

    public struct LayoutOptions
    {
        /// <summary>
        /// Alignment and expansion are stored but, unlike Xamarin.Forms, not exposed as Alignment
        /// and Expands properties, so these values can only be compared or passed on.
        /// </summary>
        readonly LayoutAlignment alignment;
        readonly bool expands;

        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            this.alignment = alignment;
            this.expands = expands;
        }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        public double Distance(Point other) => Math.Sqrt(Math.Pow(X - other.X, 2) + Math.Pow(Y - other.Y, 2));
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }
    }

    public struct Rectangle
    {
        public Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }
    }

    public struct SizeRequest
    {
        public SizeRequest(Size request)
        {
            Request = request;
        }

        public Size Request { get; }
    }

    public enum StackOrientation
    {
        Vertical,
        Horizontal
    }

    public enum TextAlignment
    {
        Start,
        Center,
        End
    }

    [Flags]
    public enum FontAttributes
    {
        None = 0,
        Bold = 1,
        Italic = 2
    }

    public enum NamedSize
    {
        Default,
        Micro,
        Small,
        Medium,
        Large
    }

    public enum Aspect
    {
        AspectFit,
        AspectFill,
        Fill
    }

    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0,
        XProportional = 1,
        YProportional = 2,
        WidthProportional = 4,
        HeightProportional = 8,
        PositionProportional = 3,
        SizeProportional = 12,
        All = ~0
    }

    /// <summary>
    /// BindingMode.OneTime, present in Xamarin.Forms, is not defined here.
    /// </summary>
    public enum BindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneWayToSource
    }
}
