using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreVo
{
    public partial class CodeScanner : global::Xamarin.Forms.ContentView
    {
        private global::GoogleVisionBarCodeScanner.CameraView ScannerView;
        private global::SkiaSharp.Views.Forms.SKCanvasView BarcodeOverlay;
        private global::SkiaSharp.Views.Forms.SKCanvasView ScannerRectangle;
        private global::IxreVo.SVGImageButton ScannerRect;
        private global::IxreVo.SVGImageButton ScannerSquare;
        private global::IxreVo.SVGImageButton CrosshairOverlay;
        private global::Xamarin.Forms.BoxView ScannerLine;

        private void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(CodeScanner));
            ScannerView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::GoogleVisionBarCodeScanner.CameraView>(this, "ScannerView");
            BarcodeOverlay = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::SkiaSharp.Views.Forms.SKCanvasView>(this, "BarcodeOverlay");
            ScannerRectangle = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::SkiaSharp.Views.Forms.SKCanvasView>(this, "ScannerRectangle");
            ScannerRect = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton>(this, "ScannerRect");
            ScannerSquare = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton>(this, "ScannerSquare");
            CrosshairOverlay = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton>(this, "CrosshairOverlay");
            ScannerLine = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "ScannerLine");
        }
    }
}
