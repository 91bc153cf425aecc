using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dashboards
{
    public partial class CardTabView : global::Xamarin.Forms.ContentView
    {
        private global::Xamarin.Forms.Frame OuterFrame;
        private global::Xamarin.Forms.Grid PopupGrid;
        private global::Syncfusion.XForms.TabView.SfTabView TabView;
        private global::Syncfusion.XForms.TabView.SfTabItem Tab0;
        private global::Syncfusion.XForms.TabView.SfTabItem Tab1;
        private global::Dashboards.CardControlsView CardControlsView;
        private global::Dashboards.CardContentsView CardContentsView;
        private global::IxreVo.SVGImageButton Close;
        private global::IxreVo.SVGImageButton Save;
        private global::IxreVo.SVGImageButton Default;

        private void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(CardTabView));
            OuterFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "OuterFrame");
            PopupGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "PopupGrid");
            TabView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.TabView.SfTabView>(this, "TabView");
            Tab0 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.TabView.SfTabItem>(this, "Tab0");
            Tab1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.TabView.SfTabItem>(this, "Tab1");
            CardControlsView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Dashboards.CardControlsView>(this, "CardControlsView");
            CardContentsView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Dashboards.CardContentsView>(this, "CardContentsView");
            Close = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton>(this, "Close");
            Save = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton>(this, "Save");
            Default = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton>(this, "Default");
        }
    }
}
