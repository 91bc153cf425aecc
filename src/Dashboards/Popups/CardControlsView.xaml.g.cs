using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dashboards
{
    public partial class CardControlsView : global::Xamarin.Forms.ContentView
    {
        private global::Xamarin.Forms.Grid PopupGrid;
        private global::Xamarin.Forms.Label Title;
        private global::Xamarin.Forms.ActivityIndicator ActivityIndicator;
        private global::Xamarin.Forms.ScrollView Scroller;
        private global::Xamarin.Forms.StackLayout SliderStack;
        private global::Xamarin.Forms.Label ColumnValue;
        private global::Syncfusion.SfRangeSlider.XForms.SfRangeSlider ColumnSlider;
        private global::Xamarin.Forms.Label SpacingValue;
        private global::Syncfusion.SfRangeSlider.XForms.SfRangeSlider SpacingSlider;
        private global::Xamarin.Forms.Label FontSizeValue;
        private global::Syncfusion.SfRangeSlider.XForms.SfRangeSlider FontSizeSlider;

        private void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(CardControlsView));
            PopupGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "PopupGrid");
            Title = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "Title");
            ActivityIndicator = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ActivityIndicator>(this, "ActivityIndicator");
            Scroller = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ScrollView>(this, "Scroller");
            SliderStack = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "SliderStack");
            ColumnValue = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "ColumnValue");
            ColumnSlider = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.SfRangeSlider.XForms.SfRangeSlider>(this, "ColumnSlider");
            SpacingValue = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "SpacingValue");
            SpacingSlider = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.SfRangeSlider.XForms.SfRangeSlider>(this, "SpacingSlider");
            FontSizeValue = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "FontSizeValue");
            FontSizeSlider = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.SfRangeSlider.XForms.SfRangeSlider>(this, "FontSizeSlider");
        }
    }
}
