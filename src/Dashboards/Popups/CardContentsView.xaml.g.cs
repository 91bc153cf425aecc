using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dashboards
{
    public partial class CardContentsView : global::Xamarin.Forms.ContentView
    {
        private global::Xamarin.Forms.DataTemplate PanelColumnTemplate;
        private global::Xamarin.Forms.Grid PopupGrid;
        private global::Xamarin.Forms.Label Title;
        private global::Xamarin.Forms.Grid ListViewGrid;
        private global::Syncfusion.ListView.XForms.SfListView listView;

        private void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(CardContentsView));
            PanelColumnTemplate = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.DataTemplate>(this, "PanelColumnTemplate");
            PopupGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "PopupGrid");
            Title = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "Title");
            ListViewGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "ListViewGrid");
            listView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.ListView.XForms.SfListView>(this, "listView");
        }
    }
}
