/*
 * Drives a dashboard screen. It loads a menu of dashboards and their panels from the service,
 * shows them as an expandable list, fetches the selected panel's HTML and hands it to HandleData.
 * On the first appearance it logs in, registers EULA acceptance, reads the currency code and
 * number format, builds the menu and opens the first panel of the first dashboard. Saved
 * per-dashboard settings are read from application properties at construction. Most event handlers
 * pass their work through rootPage.TryCatch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using IxreVo;


namespace Dashboards
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : ContentPage
    {
        /// <summary>
        /// Joins three boolean strings. For example, a vertical, non-phone, non-split layout gives
        /// "TrueFalseFalse".
        /// </summary>
        public string _orientationDeviceSplitKey;
        /// <summary>
        /// Joins the API key, dashboard ID and panel ID with "|". It is empty when no panel is
        /// selected and changes only when UpdateTopLevelKey runs.
        /// </summary>
        public string _APIDashPanelKey;
        public List<object> columnsFromShop;
        public List<CustomDict> panelList;
        public List<DashBinding> dashList = null;      //There are two lists: dashList is the Dashboards, panelList is the Panels.
        public PanelInfo CurrentPanel = null;
        public bool isPhone = false;
        List<PanelColumn> ColumnsList;
        /// <summary>
        /// Field initializers run before the constructor, so the application's main page must
        /// already have a NavigationScreen at the bottom of its stack, or this cast throws.
        /// </summary>
        public NavigationScreen rootPage = (NavigationScreen)Application.Current.MainPage.Navigation.NavigationStack[0];
        /// <summary>
        /// Read from rootPage on every access, so it follows any change to that page's binding
        /// context.
        /// </summary>
        public AppData appdata => (AppData)rootPage.BindingContext;
        DashboardsServiceManager Service => rootPage.Service;
        bool firstAppearance = true;
        public bool isiOS = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS;
        Color darkColor, lightColor;
        Dictionary<String, IValueConverter> formattingDict;
        int renderTime = 400;
        Stopwatch stopwatch = new Stopwatch();
        TextColorAlternator textAlt = new TextColorAlternator();
        ToDate toDate = new ToDate();
        BackgroundColorAlternator backAlt = new BackgroundColorAlternator();
        ToCurrency toCurrency = new ToCurrency();
        ToRoundedDecimal0 toDecimal0 = new ToRoundedDecimal0();
        ToRoundedDecimal1 toDecimal1 = new ToRoundedDecimal1();
        ToRoundedDecimal2 toDecimal2 = new ToRoundedDecimal2();
        ToRoundedDecimal3 toDecimal3 = new ToRoundedDecimal3();
        /// <summary>
        /// While this is None, a finished navigation makes the webview visible.
        /// </summary>
        JSFunction currentJSFunction = JSFunction.None;
        public Dictionary<string, DashboardSettings2> dashSettings = null;
        public Syncfusion.ListView.XForms.SfListView listView = new Syncfusion.ListView.XForms.SfListView();
        /// <summary>
        /// isSplit feeds into the inner key together with the orientation and the phone flag.
        /// </summary>
        bool isHeadline = false, hasChart = false, isSplit = false, fromHandleData = false;
        string currentChart = "Column";

        public EventHandler PopupEventHandler { get; set; }

        public string OrientationDeviceSplitKey
        {
            // Recomputes the key on every read, so it reflects the current orientation rather than
            // the orientation at construction.
            get
            {
                UpdateInnerKey();
                return _orientationDeviceSplitKey;
            }
        }

        public void UpdateTopLevelKey()
        {
            // Without a selected panel the key is empty instead of partly built.
            if (CurrentPanel != null)
            {
                _APIDashPanelKey = Service.DashboardSMData.APIKey + "|" + CurrentPanel.DashID + "|" + CurrentPanel.PanelID;
                return;
            }
            _APIDashPanelKey = "";
        }

        public void UpdateInnerKey()
        {
            _orientationDeviceSplitKey = verticalOrientation.ToString() + isPhone.ToString() + isSplit.ToString();
        }

        /// <summary>
        /// Portrait means the main page is strictly taller than wide, so a square page counts as
        /// landscape.
        /// </summary>
        public bool verticalOrientation => Application.Current.MainPage.Height > Application.Current.MainPage.Width;

        public DashboardPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            // InitializeComponent must run before the named elements below are used for event
            // wiring.
            InitializeComponent();
            MenuBanner.SizeChanged += MenuBannerSizing;
            SizeChanged += Sizing;
            ContentGrid.SizeChanged += ContentGrid_SizeChanged;
            this.appdata.PropertyChanged += Appdata_PropertyChanged;
            CardControls.Clicked += async (s, a) => await ShowCardControls();
            UpdateInnerKey();
            // Settings persist as one JSON dictionary under "dashSettings". Without it the page
            // starts with an empty dictionary, so later lookups never see null.
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("dashSettings") == true)
            {
                string dashSett = Application.Current.Properties["dashSettings"] as string;
                dashSettings = JsonConvert.DeserializeObject<Dictionary<string, DashboardSettings2>>(dashSett);
            }
            else
            {
                dashSettings = new Dictionary<string, DashboardSettings2>();
            }
            // A screen under 7.9 inches counts as a phone. For example, a 6.1-inch screen is a
            // phone and both header labels drop to size 18.
            isPhone = DependencyService.Get<IScreenSizeInches>().GetScreenSizeInches() < 7.9;
            if (isPhone == true)
            {
                HeaderLabel.FontSize = AsOfDate.FontSize = 18;
            }
            // Maps format names to the converters created above, so a format name can select its
            // value converter.
            formattingDict = new Dictionary<string, IValueConverter>() 
            {
                { "Currency", toCurrency },
                { "Zero", toDecimal0 },
                { "One", toDecimal1 },
                { "Two", toDecimal2 },
                { "Three", toDecimal3 }
            };
            // The dark and light colors come from the same converter, with a null parameter and
            // "light" respectively. Both use the culture named by the stored "currentLanguage"
            // property, which must be present and a valid culture name.
            darkColor = (Color)textAlt.Convert(null, typeof(Color), null, new System.Globalization.CultureInfo(Application.Current.Properties["currentLanguage"] as string));
            lightColor = (Color)textAlt.Convert(null, typeof(Color), "light", new System.Globalization.CultureInfo(Application.Current.Properties["currentLanguage"] as string));
            webview.Navigating += Webview_Navigating;
            webview.Navigated += Webview_Navigated;
            RenewListView();
        }

        /// <summary>
        /// Returns true whatever argument is passed.
        /// </summary>
        bool DummyLayoutFunc(bool def = false) => true;

        private void Appdata_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Keeps the grid's column count in step with the CardColumns setting, but only while
            // the list uses a GridLayout.
            if (e.PropertyName == "CardColumns")
            {
                if (this.listView.LayoutManager is Syncfusion.ListView.XForms.GridLayout Layout)
                    Layout.SpanCount = this.appdata.CardColumns;
            }
        }

        public async Task ShowCardControls() => await rootPage.TryCatch(ShowCardControlsDelegate);

        private async Task ShowCardControlsDelegate(params object[] args)
        {
            await ShowCardTabView();
        }

        /// <summary>
        /// Waits 150 ms, then calls the Kickoff script. After that it clears the busy overlay and
        /// closes the drawer, which reverses what OnAppearingDelegate and PanelChangedDelegate set
        /// before loading.
        /// </summary>
        private async void Webview_Navigating(object sender, WebNavigatingEventArgs e)
        {
            await Task.Delay(150);
            await CallJavascript(JSFunction.Kickoff, 150, 0);			//Calls whatever JS page is currently being shown.
            ShowHideBusy(false);
            Drawer.IsOpen = false;
        }

        private void Webview_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // If a script function is still pending, the webview stays as it is.
            if (currentJSFunction == JSFunction.None)
            {
                webview.Opacity = 1;
            }
        }

        protected override async void OnAppearing() => await rootPage.TryCatch(OnAppearingDelegate);

        private async Task OnAppearingDelegate(params object[] args)
        {
            // base.OnAppearing runs inside the delegate, so it also goes through TryCatch.
            base.OnAppearing();
            // firstAppearance is cleared only at the very end, so a run that throws earlier
            // repeats the whole startup on the next appearance.
            if (firstAppearance == true)
            {
                ShowHideBusy(true);
                Drawer.IsOpen = true;
                await rootPage.HandleLogin();
                await rootPage.TryCatch(Service.RegisterEulaAccepted);
                // Expects item 0 to hold the currency-code JSON and item 1 to hold
                // NumberFormatInfo JSON. Each item is re-serialized with ToString and then
                // deserialized.
                var data = await rootPage.AttemptServiceCall(Service.GetMiscDashboardData<List<object>>);

                appdata.CurrencyCode = JsonConvert.DeserializeObject<CurrencyCode>(data[0].ToString());
                appdata.NFI = JsonConvert.DeserializeObject<System.Globalization.NumberFormatInfo>(data[1].ToString());
                await PopulateAccordionView();
                // Requires the first dashboard to have at least one panel. The next line reaches
                // that dashboard's panel list through the template's layout (outer Grid, child 1
                // Grid, child 0 list view) and marks the panel as selected and current.
                var dash = dashList[0].List[0];
                (((BStack.Children[0] as Grid).Children[1] as Grid).Children[0] as Syncfusion.ListView.XForms.SfListView).SelectedItem = CurrentPanel = dash;
                HeaderLabel.Text = dash.PanelTitle;

                // The panel HTML is requested with the dashboard ID, the panel ID and the iOS
                // flag, then rendered with no pending script function.
                var response = await rootPage.AttemptServiceCall(Service.GetDashboardPanelHTML<string>, dash.DashID, dash.PanelID, isiOS);
                await HandleData(response, JSFunction.None);
                firstAppearance = false;
            }
        }

        async Task PopulateAccordionView()
        {
            // The response is serialized and then deserialized as ExpandoObjects so its fields can
            // be read by name at runtime.
            var dashResponse = await rootPage.AttemptServiceCall(Service.GetDashboardMenuItems<object>);

            //The actual class (ExpandoObject) is a generic type of class that allows fields to be defined at runtime.
            //This is important as we may not know in advance what fields our controller JSON is going to provide us with.
            // (Source Documentation: https://learn.microsoft.com/en-us/dotnet/api/system.dynamic.expandoobject )
            // (Source Documentation for Converter Parameter: https://www.newtonsoft.com/json/help/html/T_Newtonsoft_Json_Converters_ExpandoObjectConverter.htm )
            string allItemsAsJson = JsonConvert.SerializeObject(dashResponse);
            Newtonsoft.Json.Converters.ExpandoObjectConverter converter = new Newtonsoft.Json.Converters.ExpandoObjectConverter();
            dynamic Dashboards = JsonConvert.DeserializeObject<List<System.Dynamic.ExpandoObject>>(allItemsAsJson, converter);
            dashList = new List<DashBinding>();

            // Each dashboard must provide DashboardTitle, ID and Panels, and each panel must
            // provide PanelTitle and DashboardPanel_ID. A missing member fails the dynamic access.
            foreach (dynamic ExpObject in Dashboards)
            {
                DashBinding dashbinding = new DashBinding()
                { DashboardTitle = ExpObject.DashboardTitle, DashID = ExpObject.ID.ToString() };
                // ExpandoObjectConverter turns JSON arrays into List<object>, which is why this
                // cast works.
                var panels = (List<object>)ExpObject.Panels;
                List<PanelInfo> panellist = new List<PanelInfo>();
                foreach (dynamic panel in panels)
                {
                    panellist.Add(new PanelInfo()
                    {
                        DashID = dashbinding.DashID,
                        PanelTitle = panel.PanelTitle,
                        PanelID = panel.DashboardPanel_ID.ToString(),
                    });
                }
                dashbinding.List = panellist;
                dashList.Add(dashbinding);
            }
            // An empty menu raises a localized error, which stops the first-appearance startup.
            if (dashList.Count == 0)	//If this is a brand new user.
            {
                throw new Exception(IxreVo.Languages.NoDashboardAccess);
            }
            else
            {
                // Only the first dashboard starts expanded. The template is assigned before
                // ItemsSource so the items are built with it.
                dashList[0].IsExpanded = true;
                BStack.ItemDataTemplate = ExpandableTemplate;
                BStack.ItemsSource = dashList;
            }
        }

        void DashTitle_Clicked(object sender, EventArgs e)
        {
            // The tapped title's binding context is its dashboard, so tapping toggles only that
            // dashboard's expansion.
            DashBinding db = (sender as View).BindingContext as DashBinding;
            db.IsExpanded = !db.IsExpanded;
        }

        private async void PanelChanged(object sender, Syncfusion.ListView.XForms.ItemSelectionChangedEventArgs e) => await rootPage.TryCatch(PanelChangedDelegate, e);

        private async Task PanelChangedDelegate(params object[] args)
        {
            Syncfusion.ListView.XForms.ItemSelectionChangedEventArgs e = (Syncfusion.ListView.XForms.ItemSelectionChangedEventArgs)args[0];
            // Uses the first newly selected item. First() throws if no dashboard has the panel's
            // DashID.
            PanelInfo panel = CurrentPanel = e.AddedItems[0] as PanelInfo;
            ShowHideBusy(true);
            int DashIndex = dashList.IndexOf(dashList.Where(x => x.DashID == panel.DashID).First());
            // Clears the selection in every other dashboard's list, using the same template path
            // as at startup, so only one panel looks selected across the whole menu.
            for (int i = 0; i < dashList.Count; i++)
            {
                if (i != DashIndex)
                {
                    (((((BStack.Children[i] as Grid).Children[1] as Grid).Children[0]) as Syncfusion.ListView.XForms.SfListView).SelectedItem) = null;
                }
            }
            HeaderLabel.Text = panel.PanelTitle;
            var response = await rootPage.AttemptServiceCall(Service.GetDashboardPanelHTML<string>, panel.DashID, panel.PanelID, isiOS);
            await HandleData(response, JSFunction.None);
        }

        public void ShowHideBusy(bool busy)
        {
            // One flag drives the dimmer and the spinner. It also makes the page
            // input-transparent, so taps are ignored while loading.
            ScreenDimmer.IsVisible = ActivityIndicator.IsRunning = ActivityIndicator.IsVisible = InputTransparent = busy;
        }

        private void HeaderButton_SizeChanged(object sender, EventArgs e)
        {
        }

        private async void HandleOptions(object sender, EventArgs e) => await rootPage.TryCatch(HandleOptionsDelegate);
    }
}
