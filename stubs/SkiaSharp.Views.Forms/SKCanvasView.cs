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
            if (Width <= 0 || Height <= 0)
                return;
            var info = new SKImageInfo((int)Width, (int)Height);
            using (var surface = SKSurface.Create(info))
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
        }
    }
}
