/*
 * Hosts a Google Vision barcode camera view and draws overlay guides whose visibility and size
 * come from bindable properties, each sized from the root page width. Each detection replaces
 * ResultsList. On Android, Draw repaints a SkiaSharp overlay that maps every code's corners from
 * preview pixels to canvas pixels and marks the code nearest the canvas center, recording its
 * index in SelectedIndex. On other platforms the result flagged ClosestToCenter is taken instead.
 * After StartScan arms CaptureNow, the next detection with a valid SelectedIndex raises
 * ScanCompleted once with that code's display value. A one-shot 500 ms timer, restarted by Draw
 * and stopped by each detection, clears the overlay once detections stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GoogleVisionBarCodeScanner;
using Xamarin.Essentials;
using System.Threading;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System.Text;
using System.Collections.Concurrent;
using System.Timers;

namespace IxreVo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodeScanner : ContentView
    {
        /// <summary>
        /// Decides whether the overlay paint handler swaps the reported preview width and height
        /// when it builds the source coordinate range.
        /// </summary>
        private bool IsPortrait()
        {
            return DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait;
        }
        /// <summary>
        /// Set only by StartScan and StopScan, alongside CaptureNow.
        /// </summary>
        public bool IsScanning;
        /// <summary>
        /// Raised from ScannerView_OnDetected at most once per StartScan, because CaptureNow is
        /// cleared before the event is invoked.
        /// </summary>
        public event EventHandler<ScanCompletedEventArgs> ScanCompleted;
        /// <summary>
        /// The change callback copies the bound value into the QR property, whose setter updates
        /// the overlay; a null value is ignored. The same pattern is used by every bindable
        /// property below.
        /// </summary>
        public static BindableProperty QRProperty = BindableProperty.Create(propertyName: "QR", returnType: typeof(bool), declaringType: typeof(View), defaultValue: false, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            if (newValue == null)
                return;
            (bindable as CodeScanner).QR = (bool)newValue;

        });
        private bool _qr;
        public bool QR
        {
            get { return _qr; }
            set
            {
                // The guard skips repeated assignments of the same value, so the overlay is shown,
                // hidden and resized only on a real change.
                if (_qr != value)
                {
                    _qr = value;
                    ScannerSquare.IsVisible = _qr;
                    // The square's side is 35% of the root page width, e.g. a 400-unit-wide page
                    // gives a 140 by 140 square.
                    ScannerSquare.HeightRequest = ScannerSquare.WidthRequest = (rootPage.Width * 0.35);
                }
            }
        }
        public static BindableProperty BarcodeProperty = BindableProperty.Create(propertyName: "Barcode", returnType: typeof(bool), declaringType: typeof(View), defaultValue: false, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            if (newValue == null)
                return;
            (bindable as CodeScanner).Barcode = (bool)newValue;

        });
        private bool _barcode;
        public bool Barcode
        {
            get { return _barcode; }
            set
            {
                if (_barcode != value)
                {
                    _barcode = value;
                    ScannerRect.IsVisible = _barcode;
                    // Only the width is set, at 40% of the root page width; the height is left to
                    // the layout.
                    ScannerRect.WidthRequest = (rootPage.Width * 0.4);
                }
            }
        }
        public static BindableProperty CrosshairProperty = BindableProperty.Create(propertyName: "Crosshair", returnType: typeof(bool), declaringType: typeof(View), defaultValue: false, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            if (newValue == null)
                return;
            (bindable as CodeScanner).Crosshair = (bool)newValue;

        });
        private bool _crosshair;
        public bool Crosshair 
        {
            get { return _crosshair; }
            set
            {
                if (_crosshair != value)
                {
                    _crosshair = value;
                    CrosshairOverlay.IsVisible = _crosshair;
                    // The crosshair is square, 20% of the root page width, e.g. 80 units on a
                    // 400-unit page.
                    CrosshairOverlay.HeightRequest = CrosshairOverlay.WidthRequest = (rootPage.Width * 0.2);
                }
            }
        }
        public static BindableProperty AimedScanProperty = BindableProperty.Create(propertyName: "AimedScan", returnType: typeof(bool), declaringType: typeof(View), defaultValue: false, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            if (newValue == null)
                return;
            (bindable as CodeScanner).AimedScan = (bool)newValue;

        });
        private bool _aimed;
        public bool AimedScan 
        {
            get { return _aimed; }
            set
            {
                if (_aimed != value)
                {
                    _aimed = value;
                    // Only visibility changes here; nothing is resized.
                    ScannerLine.IsVisible = _aimed;
                }
            }
        }
        /// <summary>
        /// Defaults to 800; on Android the paint handler later overwrites the backing field
        /// directly from the preview size, which bypasses this setter and so does not push the new
        /// value to ScannerView.
        /// </summary>
        public static BindableProperty VideoDisplayWidthProperty = BindableProperty.Create(propertyName: "VideoDisplayWidth", returnType: typeof(int), declaringType: typeof(View), defaultValue: 800, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            if (newValue == null)
                return;
            (bindable as CodeScanner).VideoDisplayWidth = (int)newValue;

        });
        private int _videoDisplayWidth;
        public int VideoDisplayWidth 
        {
            get { return _videoDisplayWidth; }
            set
            {
                if (_videoDisplayWidth != value)
                {
                    _videoDisplayWidth = value;
                    // Forwards the value to the native scanner view's output width.
                    ScannerView.VideoOutputDisplayWidth = _videoDisplayWidth;
                }
            }
        }
        public static BindableProperty VideoDisplayHeightProperty = BindableProperty.Create(propertyName: "VideoDisplayHeight", returnType: typeof(int), declaringType: typeof(View), defaultValue: 768, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            if (newValue == null)
                return;
            (bindable as CodeScanner).VideoDisplayHeight = (int)newValue;

        });
        private int _videoDisplayHeight;
        public int VideoDisplayHeight 
        {
            get { return _videoDisplayHeight; }
            set
            {
                if (_videoDisplayHeight != value)
                {
                    _videoDisplayHeight = value;
                    ScannerView.VideoOutputDisplayHeight = _videoDisplayHeight;
                }
            }
        }
        /// <summary>
        /// Registered under the name "HighlightAllCodes"; the setter only stores the flag, which
        /// the overlay paint handler reads to decide whether codes other than the nearest one are
        /// drawn.
        /// </summary>
        public static BindableProperty HighlightProperty = BindableProperty.Create(propertyName: "HighlightAllCodes", returnType: typeof(bool), declaringType: typeof(View), defaultValue: false, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            if (newValue == null)
                return;
            (bindable as CodeScanner).HighlightAllCodes = (bool)newValue;

        });
        private bool _highlightAllCodes;
        public bool HighlightAllCodes 
        {
            get { return _highlightAllCodes; }
            set
            {
                if (_highlightAllCodes != value)
                {
                    _highlightAllCodes = value;
                }
            }
        }

        /// <summary>
        /// Resolved in a field initializer, so it runs before InitializeComponent; the cast throws
        /// InvalidCastException if the first page on the navigation stack is not a
        /// NavigationScreen.
        /// </summary>
        private NavigationScreen rootPage = (NavigationScreen)Application.Current.MainPage.Navigation.NavigationStack[0];
        /// <summary>
        /// Replaced with a new list on every detection, so any reference held by callers goes
        /// stale.
        /// </summary>
        public List<BarcodeResult> ResultsList = new List<BarcodeResult>();
        System.Timers.Timer clearTimer;
        /// <summary>
        /// Rectangles holds each result's box in preview pixels and ScaledRectangles the same box
        /// in canvas pixels; on Android both are rebuilt on every paint in the same order as
        /// ResultsList, so one index addresses all three.
        /// </summary>
        public List<SKRect> Rectangles = new List<SKRect>();
        public List<SKRect> ScaledRectangles = new List<SKRect>();
        public List<string> Strings = new List<string>();
        /// <summary>
        /// -1 means no code is selected; Clear does not reset it, so it keeps its last value until
        /// the next paint or detection changes it.
        /// </summary>
        public int SelectedIndex = -1;
        /// <summary>
        /// Alpha 110 of 255 keeps the camera image visible under the fill; green marks the selected
        /// code and red the others.
        /// </summary>
        SKPaint greenPaint = new SKPaint()
        {
            Style = SKPaintStyle.Fill,
            Color = SKColor.FromHsl(115, 100, 50, 110)
        };
        SKPaint redPaint = new SKPaint()
        {
            Style = SKPaintStyle.Fill,
            Color = SKColor.FromHsl(0, 100, 50, 110)
        };
        SKPaint linePaint = new SKPaint()
        {
            Style = SKPaintStyle.Fill,
            Color = SKColor.FromHsl(0, 100, 50, 110),
            StrokeWidth = 3
        };
        SKPaint textPaint = new SKPaint()
        {
            Style = SKPaintStyle.Fill,
            TextSize = 48
        };
        /// <summary>
        /// Opaque red, used by DrawDebugInfo for the scaled corner markers.
        /// </summary>
        SKPaint scaledPaint = new SKPaint()
        {
            Style = SKPaintStyle.Fill,
            Color = SKColor.FromHsl(0, 100, 50, 255)

        };
        public CodeScanner()
        {
            InitializeComponent();
            // The timer starts enabled, so the overlay is cleared once, 500 ms after construction.
            CreateTimer();
        }

        private void CreateTimer()
        {
            clearTimer = new System.Timers.Timer(500);
            clearTimer.Elapsed += ClearTimer_Elapsed;
            // One-shot: it fires once per Start and is restarted by Draw after each Android
            // detection.
            clearTimer.AutoReset = false;
            clearTimer.Enabled = true;
        }

        /// <summary>
        /// Elapsed fires on a thread-pool thread, so the lists and the canvas view are only touched
        /// after marshalling to the main thread.
        /// </summary>
        private void ClearTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Clear();
                BarcodeOverlay.InvalidateSurface();
            });
        }

        public void Clear()
        {
            Strings.Clear();
            Rectangles.Clear();
            ScaledRectangles.Clear();
            ResultsList.Clear();
        }

        public bool IsTorchOn
        {
            get
            {
                return GoogleVisionBarCodeScanner.Methods.IsTorchOn();
            }
        }
        /// <summary>
        /// Arms CaptureNow so the next detection that has a valid selection raises ScanCompleted.
        /// </summary>
        public void StartScan()
        {
            CaptureNow = true;
            IsScanning = true;
        }
        public void StopScan()
        {
            CaptureNow = false;
            IsScanning = false;
        }
        public void ToggleTorch()
        {
            GoogleVisionBarCodeScanner.Methods.ToggleFlashlight();
        }

        private void BarcodeOverlay_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            // The overlay is only drawn on Android; other platforms never build Rectangles or
            // ScaledRectangles here.
            if (Device.RuntimePlatform == Device.Android)
            {
                var ctx = e.Surface.Canvas;
                // The state is reset before the empty-list check, so an empty ResultsList repaints
                // a blank canvas with no selection.
                SelectedIndex = -1;
                ctx.Clear();
                Rectangles.Clear();
                ScaledRectangles.Clear();

                var firstResult = ResultsList.FirstOrDefault();
                if (firstResult == null)
                    return;

                // In portrait the preview's width and height are swapped, e.g. a 1280 by 720
                // preview gives a source range of 720 wide by 1280 tall.
                if(IsPortrait())
                {
                    _videoDisplayHeight = firstResult.ActualPreviewWidth;
                    _videoDisplayWidth = firstResult.ActualPreviewHeight;
                } else
                {
                    _videoDisplayHeight = firstResult.ActualPreviewHeight;
                    _videoDisplayWidth = firstResult.ActualPreviewWidth;
                }
                // These ranges feed ScaleValue, mapping preview pixels linearly onto the canvas in
                // pixels (e.Info), not layout units.
                sourceXRangeMin = 0;
                sourceXRangeMax = _videoDisplayWidth;
                sourceYRangeMin = 0;
                sourceYRangeMax = _videoDisplayHeight;

                targetXRangeMin = 0;
                targetXRangeMax = e.Info.Width;
                targetYRangeMin = 0;
                targetYRangeMax = e.Info.Height;

                // Integer division, so an odd canvas width of 1081 gives a center X of 540.
                Point ScreenCenter = new Point(e.Info.Width / 2, e.Info.Height / 2);
                var CenteredIndex = -1;
                var CloserDistance = double.MaxValue;
                for (int i = 0; i < ResultsList.Count; i++)
                {
                    var r = ResultsList[i];

                    // Width comes from the top edge and height from the left edge, so the box is
                    // axis-aligned even if the reported corners are rotated.
                    var width = r.TopRightX - r.TopLeftX;
                    var height = r.BottomLeftY - r.TopLeftY;
                    var left = (float)Convert.ToDouble(r.TopLeftX);
                    var top = (float)Convert.ToDouble(r.TopLeftY);
                    SKRect rect = SKRect.Create(left, top, width, height);

                    Rectangles.Add(rect);

                    var scaled = ScaleRect(rect);
                    ScaledRectangles.Add(scaled);

                    // Get point based on scaled size
                    Point BarcodeCenter = new Point(scaled.MidX, scaled.MidY);

                    // Euclidean distance in canvas pixels; the strict comparison keeps the earlier
                    // result on a tie.
                    var Distance = BarcodeCenter.Distance(ScreenCenter);
                    if(Distance < CloserDistance)
                    {
                        CloserDistance = Distance;
                        CenteredIndex = i;
                    }

                    // Drawing waits for the last result so CenteredIndex has been compared against
                    // every code before anything is painted.
                    if (i == ResultsList.Count - 1)
                    {
                        // Without highlighting only the nearest code gets a green box and the
                        // others are not drawn at all.
                        if (!_highlightAllCodes)
                        {
                            var scaledCenter = ScaledRectangles[CenteredIndex];
                            ctx.DrawRect(scaledCenter, greenPaint);
                            SelectedIndex = CenteredIndex;
                            break;
                        }
                        else
                        {
                            // With highlighting every scaled box is drawn, the nearest in green
                            // and the rest in red.
                            for (int index1 = 0; index1 < ScaledRectangles.Count; index1++)
                            {
                                var scaled1 = ScaledRectangles[index1];

                                if (index1 == CenteredIndex)
                                {
                                    ctx.DrawRect(scaled1, greenPaint);
                                    SelectedIndex = index1;
                                }
                                else if (_highlightAllCodes)
                                    ctx.DrawRect(scaled1, redPaint);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws raw corners as circles of radius 5, 10, 15 and 20 (top-left, top-right,
        /// bottom-left, bottom-right) so they can be told apart, the scaled corners the same way in
        /// opaque red, and the values as text. resultIndex must be valid in both ResultsList and
        /// ScaledRectangles, which on Android holds only after a paint.
        /// </summary>
        public void DrawDebugInfo(SKCanvas canvas, int resultIndex)
        {
            BarcodeResult result = ResultsList[resultIndex];

            var first = new StringBuilder();
            first.Append("TOP=");
            first.Append("TLX: " + result.TopLeftX.ToString());
            first.Append(" ");
            first.Append("TLY: " + result.TopLeftY.ToString());
            first.Append(" ");
            canvas.DrawCircle(result.TopLeftX, result.TopLeftY, 5, textPaint);
            first.Append("TRX: " + result.TopRightX.ToString());
            first.Append(" ");
            first.Append("TRY: " + result.TopRightY.ToString());
            first.Append(" ");
            canvas.DrawCircle(result.TopRightX, result.TopRightY, 10, textPaint);

            var second = new StringBuilder();
            second.Append("BOTTOM=");
            second.Append("BLX: " + result.BottomLeftX.ToString());
            second.Append(" ");
            second.Append("BLY: " + result.BottomLeftY.ToString());
            second.Append(" ");
            canvas.DrawCircle(result.BottomLeftX, result.BottomLeftY, 15, textPaint);
            second.Append("BRX: " + result.BottomRightX.ToString());
            second.Append(" ");
            second.Append("BRY: " + result.BottomRightY.ToString());
            second.Append(" ");
            canvas.DrawCircle(result.BottomRightX, result.BottomRightY, 20, textPaint);

            var scaled = ScaledRectangles[resultIndex];

            var last = new StringBuilder();
            last.Append("TOP=");
            last.Append("T: " + scaled.Top.ToString());
            last.Append(" ");
            last.Append("L: " + scaled.Left.ToString());
            last.Append(" ");
            last.Append("B: " + scaled.Bottom.ToString());
            last.Append(" ");
            last.Append("R: " + scaled.Right.ToString());
            last.Append(" ");
            canvas.DrawCircle(scaled.Left, scaled.Top, 5, scaledPaint);
            canvas.DrawCircle(scaled.Right, scaled.Top, 10, scaledPaint);
            canvas.DrawCircle(scaled.Left, scaled.Bottom, 15, scaledPaint);
            canvas.DrawCircle(scaled.Right, scaled.Bottom, 20, scaledPaint);

            // Rows are 48 pixels apart to match the 48-pixel text size.
            canvas.DrawText(first.ToString(), 10, 48, textPaint);
            canvas.DrawText(second.ToString(), 10, 96, textPaint);
            canvas.DrawText(last.ToString(), 10, 144, textPaint);
            canvas.DrawText("DeviceHeight: " + DeviceDisplay.MainDisplayInfo.Height.ToString(), 10, 192, textPaint);
            canvas.DrawText("DeviceWidth: " + DeviceDisplay.MainDisplayInfo.Width.ToString(), 10, 240, textPaint);
            // Draws a vertical ruler at x = 1000 with a label every 100 pixels from 0 to 2900.
            for (int index1 = 0; index1 < 3000; index1 += 100)
            {
                canvas.DrawText("----"+index1.ToString(), 1000, index1, textPaint);
            }
        }

        /// <summary>
        /// SKRect is a struct, so the parameter is a copy; the caller's rectangle is unchanged and
        /// the scaled copy is returned.
        /// </summary>
        public SKRect ScaleRect(SKRect rect)
        {
            rect.Left = ScaleValue(rect.Left, false);
            rect.Top = ScaleValue(rect.Top, true);
            rect.Right = ScaleValue(rect.Right, false);
            rect.Bottom = ScaleValue(rect.Bottom, true);
            return rect;
        }

        float targetXRangeMin;
        float targetXRangeMax;
        float targetYRangeMin;
        float targetYRangeMax;
        float sourceXRangeMin;
        float sourceXRangeMax;
        float sourceYRangeMin;
        float sourceYRangeMax;

        /// <summary>
        /// Linear range mapping: target min + (value − source min) × target span / source span. For
        /// example, with a 720-pixel source and a 1080-pixel canvas, x = 360 maps to 540. A zero
        /// source span gives an infinite or NaN float rather than an exception.
        /// </summary>
        public float ScaleValue(float valueToScale, bool isY)
        {
            var valueScaled = valueToScale;
            if (isY)
            {
                valueScaled = targetYRangeMin + ((valueToScale - sourceYRangeMin) * (targetYRangeMax - targetYRangeMin) / (sourceYRangeMax - sourceYRangeMin));
            }
            else
            {
                valueScaled = targetXRangeMin + ((valueToScale - sourceXRangeMin) * (targetXRangeMax - targetXRangeMin) / (sourceXRangeMax - sourceXRangeMin));
            }
            return valueScaled;
        }

        /// <summary>
        /// Armed by StartScan and cleared by StopScan or when ScanCompleted is raised.
        /// </summary>
        bool CaptureNow = false;
        /// <summary>
        /// Requests an overlay repaint and restarts the 500 ms clear timer, so the boxes vanish if
        /// no further detection arrives.
        /// </summary>
        public void Draw()
        {
            BarcodeOverlay.InvalidateSurface();
            clearTimer.Start();
        }

        private void ScannerView_OnDetected(object sender, OnDetectedEventArg args)
        {
            // Stops timer
            clearTimer.Stop();

            Clear();

            // ToList copies the results, so later changes to args.BarcodeResults do not affect
            // ResultsList.
            ResultsList = args.BarcodeResults.ToList();
           
            if (Device.RuntimePlatform == Device.Android)
            {
                Draw();
            }
            else
            {
                // If several results are flagged the last one wins; if none are, SelectedIndex
                // keeps its previous value.
                for (var index = 0; index < ResultsList.Count; index++)
                {
                    var result = ResultsList[index];
                    if (result.ClosestToCenter)
                        SelectedIndex = index;
                }
            }

           
            // The upper bound guards against an index left over from an earlier, longer result
            // list.
            if (CaptureNow && SelectedIndex > -1 && SelectedIndex < ResultsList.Count())
            {
                CaptureNow = false;
                var result = ResultsList.ElementAt(SelectedIndex);

                var eventArgs = new ScanCompletedEventArgs(result.DisplayValue);
                // SetIsScanning(true) is called on both branches, so the library keeps scanning
                // whether or not a result was delivered.
                GoogleVisionBarCodeScanner.Methods.SetIsScanning(true);

                ScanCompleted?.Invoke(this, eventArgs);
            }
            else
            {
                GoogleVisionBarCodeScanner.Methods.SetIsScanning(true);
            }
        }

        private void ScannerRectangle_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            if (_barcode)
            {
                var paint = new SKPaint();
                paint.Style = SKPaintStyle.Fill;
                paint.Color = SKColor.FromHsl(0, 95, 45, 179);
                paint.StrokeWidth = 6;
                var rect = new SKRect();
                // Builds a rectangle half the canvas width and a fifth of its height, centered,
                // e.g. an 800 by 600 canvas gives a 400 by 120 rectangle at (200, 240).
                rect.Size = new SKSize(e.Info.Width / 2, e.Info.Height / 5);
                var location = new SKPoint(e.Info.Width / 2, e.Info.Height / 2);
                location.X -= rect.Size.Width / 2;
                location.Y -= rect.Size.Height / 2;
                rect.Location = location;
            }
        }

        /// <summary>
        /// Adds the element's X and Y to those of each ancestor, stopping at the ancestor whose
        /// parent is the App. Each ancestor is cast to VisualElement, so a non-visual parent throws
        /// InvalidCastException, and a null Parent before the App throws NullReferenceException.
        /// </summary>
        public Point GetScreenCoordinates(VisualElement view)
        {
            var x = view.X;
            var y = view.Y;
            if(view.Parent.GetType() != typeof(App))
            {
                VisualElement parent = (VisualElement)view.Parent;
                while (parent != null)
                {
                    x += parent.X;
                    y += parent.Y;

                    if (parent.Parent.GetType() == typeof(App))
                    {
                        parent = null;
                    }
                    else
                    {
                        parent = (VisualElement)parent.Parent;
                    }
                }
            }
            return new Point(x, y);
        }
    }
}
