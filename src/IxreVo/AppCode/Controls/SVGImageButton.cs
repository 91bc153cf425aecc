/*
 * Draws embedded SVG resources with SkiaSharp in two views: SVGImageButton, a button that can lay
 * text over its image, and SVG, a plain image. Both host an SKCanvasView and repaint it when their
 * size or a bound property changes. Painting goes through the shared Draw, which fills the
 * background, fits the SVG into the canvas and writes the text.
 */
using System;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Svg.Skia;
using Xamarin.Forms;

namespace IxreVo
{
    public class SVGImageButton : ViewButtonBase
    {
        public static readonly BindableProperty SVGImageNameProperty =
            BindableProperty.Create(nameof(SVGImageName), typeof(string), typeof(SVGImageButton), propertyChanged: Redraw);

        public static readonly BindableProperty DynamicImageTextProperty =
            BindableProperty.Create(nameof(DynamicImageText), typeof(string), typeof(SVGImageButton), propertyChanged: Redraw);

        private readonly SKCanvasView canvas = new SKCanvasView();

        public string SVGImageName
        {
            get => (string)GetValue(SVGImageNameProperty);
            set => SetValue(SVGImageNameProperty, value);
        }

        public string DynamicImageText
        {
            get => (string)GetValue(DynamicImageTextProperty);
            set => SetValue(DynamicImageTextProperty, value);
        }

        public SVGImageButton()
        {
            canvas.PaintSurface += (sender, e) =>
                SVG.Draw(e, SVGImageName, ButtonBackgroundColor, SquareCorners ? 0 : CornerRadius, DynamicImageText);
            // Repainting on size change makes the image fit the new pixel size of the canvas.
            canvas.SizeChanged += (sender, e) => canvas.InvalidateSurface();
            Content = canvas;
        }

        protected override void OnAppearanceChanged()
        {
            canvas.InvalidateSurface();
        }

        private static void Redraw(BindableObject bindable, object oldValue, object newValue)
        {
            ((SVGImageButton)bindable).OnAppearanceChanged();
        }
    }

    public class SVG : ContentView
    {
        public static readonly BindableProperty SVGImageNameProperty =
            BindableProperty.Create(nameof(SVGImageName), typeof(string), typeof(SVG),
                propertyChanged: (bindable, oldValue, newValue) => ((SVG)bindable).canvas.InvalidateSurface());

        private readonly SKCanvasView canvas = new SKCanvasView();

        public string SVGImageName
        {
            get => (string)GetValue(SVGImageNameProperty);
            set => SetValue(SVGImageNameProperty, value);
        }

        public SVG()
        {
            canvas.PaintSurface += (sender, e) => Draw(e, SVGImageName, Color.Transparent, 0, null);
            canvas.SizeChanged += (sender, e) => canvas.InvalidateSurface();
            Content = canvas;
        }

        internal static void Draw(SKPaintSurfaceEventArgs e, string resourceName, Color background, double cornerRadius, string text)
        {
            var canvas = e.Surface.Canvas;
            float width = e.Info.Width, height = e.Info.Height;
            canvas.Clear();

            if (background.A > 0)
            {
                using (var paint = new SKPaint { Color = ToSKColor(background), IsAntialias = true })
                    canvas.DrawRoundRect(new SKRect(0, 0, width, height), (float)cornerRadius, (float)cornerRadius, paint);
            }

            // The name is looked up in the manifest resources of the assembly that declares SVG; a
            // null name or a missing resource draws no image.
            using (var stream = resourceName == null ? null : typeof(SVG).Assembly.GetManifestResourceStream(resourceName))
            using (var svg = new SKSvg())
            {
                var picture = stream == null ? null : svg.Load(stream);
                var bounds = picture?.CullRect ?? SKRect.Empty;
                if (bounds.Width > 0 && bounds.Height > 0)
                {
                    // The image is scaled uniformly to fit and then centred: an image of 20x20 on
                    // a 100x50 canvas gets scale 2.5 and is drawn 50x50 at x offset 25 and y
                    // offset 0.
                    float scale = Math.Min(width / bounds.Width, height / bounds.Height);
                    canvas.Save();
                    canvas.Translate((width - bounds.Width * scale) / 2, (height - bounds.Height * scale) / 2);
                    canvas.Scale(scale);
                    // Moves the picture's cull rectangle to the origin before drawing, so a
                    // picture that does not start at 0,0 still lands in the centred box.
                    canvas.Translate(-bounds.Left, -bounds.Top);
                    canvas.DrawPicture(picture);
                    canvas.Restore();
                }
            }

            if (!string.IsNullOrEmpty(text))
            {
                using (var paint = new SKPaint { Color = SKColors.White, IsAntialias = true, TextSize = height * 0.4f, TextAlign = SKTextAlign.Center })
                    canvas.DrawText(text, width / 2, (height + paint.TextSize * 0.7f) / 2, paint);
            }
        }

        private static SKColor ToSKColor(Color color)
        {
            // Forms colour channels range from 0 to 1 and are scaled to bytes from 0 to 255.
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
