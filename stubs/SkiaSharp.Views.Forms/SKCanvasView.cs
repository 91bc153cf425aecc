// Stand-in for SkiaSharp.Views.Forms (not served here): a canvas view painted on an offscreen surface of its size.
using System;
using System.Threading;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        private int invalidated;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        // Callable from any thread: schedules one repaint on the UI thread.
        public void InvalidateSurface()
        {
            if (Interlocked.Exchange(ref invalidated, 1) == 0)
                Device.BeginInvokeOnMainThread(Paint);
        }

        private void Paint()
        {
            Interlocked.Exchange(ref invalidated, 0);
            // Layouts here give their children no bounds (no measuring engine): a canvas in one takes the nearest laid-out ancestor's size.
            double width = Width, height = Height;
            for (Element e = Parent; (width <= 0 || height <= 0) && Parent is Layout && e is VisualElement v; e = e.Parent)
            {
                width = v.Width;
                height = v.Height;
            }
            if (width <= 0 || height <= 0)
                return;
            var info = new SKImageInfo((int)width, (int)height);
            using (var surface = SKSurface.Create(info))
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
        }
    }
}
