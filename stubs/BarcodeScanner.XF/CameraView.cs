// Stand-in for BarcodeScanner.XF (not served here): the camera view, its frames read from the image file the head names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SkiaSharp;
using Xamarin.Forms;
using ZXing;

namespace GoogleVisionBarCodeScanner
{
    // The phone's camera: what it sees, and whether it has a torch.
    public static class Camera
    {
        public static string ImageFile;
        public static bool HasTorch = true;

        internal static bool Scanning;
        internal static bool TorchOn;
    }

    public static class Methods
    {
        public static bool IsTorchOn() => Camera.TorchOn;

        /// <summary>
        /// This stub only flips a flag, and the flag never turns on when HasTorch is false. The
        /// library's ToggleFlashlight switches the device's real torch.
        /// </summary>
        public static void ToggleFlashlight() => Camera.TorchOn = Camera.HasTorch && !Camera.TorchOn;

        public static void SetIsScanning(bool isScanning) => Camera.Scanning = isScanning;
    }

    public class BarcodeResult
    {
        public string DisplayValue { get; set; }
        public bool ClosestToCenter { get; set; }
        public int ActualPreviewWidth { get; set; }
        public int ActualPreviewHeight { get; set; }
        public float TopLeftX { get; set; }
        public float TopLeftY { get; set; }
        public float TopRightX { get; set; }
        public float TopRightY { get; set; }
        public float BottomLeftX { get; set; }
        public float BottomLeftY { get; set; }
        public float BottomRightX { get; set; }
        public float BottomRightY { get; set; }
    }

    public class OnDetectedEventArg : EventArgs
    {
        public List<BarcodeResult> BarcodeResults { get; set; }
    }

    public class CameraView : View
    {
        private const int FrameInterval = 500; // slower than the head's 300 ms settle, so a scanning camera lets the screen settle
        private static CameraView active;
        private static Timer timer;
        private static readonly object frameLock = new object();
        private static string decodedKey;
        private static List<BarcodeResult> decoded;
        private bool autoStartScanning = true;

        public CameraView()
        {
            active = this;
            Camera.Scanning = autoStartScanning;
            if (timer == null)
                timer = new Timer(_ => Frame(), null, FrameInterval, FrameInterval);
        }

        /// <summary>
        /// This stub stores the value but never reads it, so no vibration follows a detection. The
        /// library vibrates when it is true.
        /// </summary>
        public bool VibrationOnDetected { get; set; } = true;
        public int VideoOutputDisplayWidth { get; set; }
        public int VideoOutputDisplayHeight { get; set; }

        public bool AutoStartScanning
        {
            get => autoStartScanning;
            set => Camera.Scanning = autoStartScanning = value;
        }

        public event EventHandler<OnDetectedEventArg> OnDetected;

        // One camera frame: the newest camera view, while it is on screen and scanning, gets what the image shows.
        private static void Frame()
        {
            if (!Monitor.TryEnter(frameLock))
                return;
            try
            {
                var view = active;
                if (view == null || !Camera.Scanning || !view.IsShown() || string.IsNullOrEmpty(Camera.ImageFile) || !File.Exists(Camera.ImageFile))
                    return;
                var results = Decode(Camera.ImageFile);
                if (results.Count == 0)
                    return;
                Camera.Scanning = false;
                Device.BeginInvokeOnMainThread(() => view.OnDetected?.Invoke(view, new OnDetectedEventArg { BarcodeResults = results }));
            }
            finally
            {
                Monitor.Exit(frameLock);
            }
        }

        private bool IsShown()
        {
            Element element = this;
            while (element.Parent != null)
            {
                if (element is VisualElement visual && !visual.IsVisible)
                    return false;
                element = element.Parent;
            }
            return element is Application || element == Application.Current?.MainPage;
        }

        private static List<BarcodeResult> Decode(string file)
        {
            string key = file + "|" + File.GetLastWriteTimeUtc(file).Ticks;
            if (key != decodedKey)
            {
                decoded = new List<BarcodeResult>();
                using (var bitmap = SKBitmap.Decode(file))
                {
                    if (bitmap != null)
                        decoded = Read(bitmap);
                }
                decodedKey = key;
            }
            return new List<BarcodeResult>(decoded);
        }

        private static List<BarcodeResult> Read(SKBitmap bitmap)
        {
            int width = bitmap.Width, height = bitmap.Height;
            var pixels = bitmap.Pixels;
            var luminance = new byte[pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
                luminance[i] = (byte)((pixels[i].Red * 299 + pixels[i].Green * 587 + pixels[i].Blue * 114) / 1000);
            var reader = new BarcodeReaderGeneric();
            reader.Options.TryHarder = true;
            var found = reader.DecodeMultiple(new RGBLuminanceSource(luminance, width, height, RGBLuminanceSource.BitmapFormat.Gray8)) ?? new Result[0];
            var results = found.Where(r => r.ResultPoints != null && r.ResultPoints.Length > 0).Select(r =>
            {
                var points = r.ResultPoints.Where(p => p != null).ToList();
                float left = points.Min(p => p.X), right = points.Max(p => p.X), top = points.Min(p => p.Y), bottom = points.Max(p => p.Y);
                // In this stub the corners are the box around ZXing's result points, so a tilted
                // code reads as upright. The library gives the detector's own corner points.
                return new BarcodeResult
                {
                    DisplayValue = r.Text,
                    ActualPreviewWidth = width,
                    ActualPreviewHeight = height,
                    TopLeftX = left, TopLeftY = top, TopRightX = right, TopRightY = top,
                    BottomLeftX = left, BottomLeftY = bottom, BottomRightX = right, BottomRightY = bottom
                };
            }).ToList();
            var closest = results.OrderBy(r => Math.Pow((r.TopLeftX + r.TopRightX - width) / 2, 2) + Math.Pow((r.TopLeftY + r.BottomLeftY - height) / 2, 2)).FirstOrDefault();
            if (closest != null)
                closest.ClosestToCenter = true;
            return results;
        }
    }
}
