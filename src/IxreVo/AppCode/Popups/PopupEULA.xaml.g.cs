using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreVo
{
    public partial class PopupEULA : global::Xamarin.Forms.ContentView
    {
        private global::Syncfusion.SfPdfViewer.XForms.SfPdfViewer pdfViewerControl;
        private global::IxreVo.SVGImageButton CloseButton;
        private global::Xamarin.Forms.StackLayout AgreementControls;
        private global::IxreVo.SVGImageButton CancelButton;
        private global::IxreVo.SVGImageButton AcceptButton;

        private void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(PopupEULA));
            pdfViewerControl = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.SfPdfViewer.XForms.SfPdfViewer>(this, "pdfViewerControl");
            CloseButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton>(this, "CloseButton");
            AgreementControls = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "AgreementControls");
            CancelButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton>(this, "CancelButton");
            AcceptButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton>(this, "AcceptButton");
        }
    }
}
