/*
 * Shows the app's panel columns in a drag-reorderable list and sizes that list to fit every row. A
 * deep copy of the columns is kept from when the view was built, separate from the live columns.
 * The shared data comes from the first page in the navigation stack.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxreVo;

namespace Dashboards
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardContentsView : ContentView
    {
        public AppData appdata => (AppData)rootPage.BindingContext;
        public List<PanelColumn> originalPanelColumns;

        public EventHandler ActionEventHandler => dashboardPage.PopupEventHandler;

        public DashboardPage dashboardPage => Application.Current.MainPage.Navigation.NavigationStack.Where(x => x.GetType() == typeof(DashboardPage)).First() as DashboardPage;

        NavigationScreen rootPage = Application.Current.MainPage.Navigation.NavigationStack[0] as NavigationScreen;

        public CardContentsView()
        {
            InitializeComponent();
            // The JSON round trip makes a deep copy, so reordering appdata.PanelColumns leaves
            // this snapshot unchanged.
            originalPanelColumns = JsonConvert.DeserializeObject<List<PanelColumn>>(JsonConvert.SerializeObject(appdata.PanelColumns));
            listView.DragDropController.UpdateSource = true;
        }

        private void Frame_SizeChanged(object sender, EventArgs e)
        {
            // The height is row count × (frame height + top and bottom spacing). For example, 5
            // columns × (40 + 10) gives 250.
            ListViewGrid.HeightRequest = appdata.PanelColumns.Count * ((sender as Frame).Height + listView.ItemSpacing.VerticalThickness);
        }

        private async void ViewLifecycleEffect_OnLoaded(object sender, EventArgs e)
        {
            BindingContext = appdata;
        }
    }
}
