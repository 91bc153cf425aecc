/*
 * Hosts the sliders that let the user change the dashboard's card columns, spacing and font size
 * while the dashboard is shown. On construction it finds the DashboardPage and the root AppData
 * through the navigation stack and saves the current card layout as JSON. It then loads the slider
 * positions and labels from AppData, and only after that attaches the change handlers. Each
 * handler writes its new value into AppData and replaces the page's CardLayoutObj with a fresh
 * CardLayoutData built from all three current values. AppData is the shared state, and
 * UpdateSliderValues reads it back whenever the view is resized.
 */
using IxreVo;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Syncfusion.ListView.XForms;
using Syncfusion.SfRangeSlider.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dashboards
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardControlsView : ContentView
    {
        /// <summary>
        /// JSON snapshot of the card layout, taken in the constructor before any slider handler has
        /// replaced the page's layout object.
        /// </summary>
        public string originalSettings;
        private bool originalTheme;
        private bool originalOrientation;
        public bool switchTheme = false;
        /// <summary>
        /// Reference of the listview.
        /// </summary>
        private SfListView listView;
        /// <summary>
        /// Reference of the listview's layout settings.
        /// </summary>
        private GridLayout gridLayout;
        private CardLayoutData cardLayoutObj;
        private Func<bool, bool> dynamicallyLayout;

        /// <summary>
        /// The handler that performs a refresh of the list after making layout changes.
        /// </summary>
        public EventHandler ActionEventHandler
        {
            get
            {
                // Read from the dashboard page on every get, so it always reflects whichever
                // DashboardPage the lookup below finds.
                return dashboardPage.PopupEventHandler;
            }
        }

        /// <summary>
        /// Get the DashboardPage through the navigation stack.
        /// </summary>
        public DashboardPage dashboardPage
        {
            // Searched again on every access; First throws InvalidOperationException if no
            // DashboardPage is on the stack.
            get { return Application.Current.MainPage.Navigation.NavigationStack.Where(x => x.GetType() == typeof(DashboardPage)).First() as DashboardPage; }
        }

        public AppData appdata
        {
            get
            {
                // Null when the root page's binding context is not an AppData.
                return rootPage.BindingContext as AppData;
            }
        }

        public delegate void LayoutFunc(bool def = false);
        /// <summary>
        /// This field initializer runs before the constructor body, so the navigation stack must
        /// already hold the root page; the as cast yields null if page zero is not a
        /// NavigationScreen.
        /// </summary>
        private NavigationScreen rootPage = Application.Current.MainPage.Navigation.NavigationStack[0] as NavigationScreen;

        /// <summary>
        /// Maps font sizes to display labels; a size that is not one of these five keys makes the
        /// label lookups throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<int, string> fontSizeNames = new Dictionary<int, string>() { { 10, "Small" }, { 13, "Small-Medium" }, { 16, "Medium" }, { 19, "Medium-Large" }, { 22, "Large" } };

        public CardControlsView()
        {
            InitializeComponent();
            cardLayoutObj = dashboardPage.CardLayoutObj;
            dynamicallyLayout = new Func<bool, bool>(dashboardPage.LoadSavedCardSettings);
            originalSettings = JsonConvert.SerializeObject(cardLayoutObj);
            listView = dashboardPage.listView;
            gridLayout = dashboardPage.listView.LayoutManager as GridLayout;
            SetTheme();
            // Values are set before the handlers below are attached, so loading them does not
            // trigger writes back into AppData or the dashboard layout.
            ColumnSlider.Value = appdata.CardColumns;
            SpacingSlider.Value = appdata.CardSpacing;
            FontSizeSlider.Value = appdata.CardFontSize;
            ColumnSlider.ValueChanging += ColumnSlider_ValueChanging;
            SpacingSlider.ValueChanging += SpacingSlider_ValueChanged;
            FontSizeSlider.ValueChanging += FontSizeSlider_ValueChanged;
            ColumnValue.Text = appdata.CardColumns + " " + Languages.Columns;
            SpacingValue.Text = appdata.CardSpacing.ToString();
            FontSizeValue.Text = fontSizeNames[appdata.CardFontSize];
            SliderStack.SizeChanged += SliderStack_SizeChanged;
            // Re-syncs the sliders and labels from AppData on each resize.
            SizeChanged += (s, a) => { UpdateSliderValues(); };
        }

        public void DummyLayoutMethod(bool defaultLayout = false)
        {

        }

        private void SliderStack_SizeChanged(object sender, EventArgs e)
        {
        }

        private void SetTheme()
        {
            if (Application.Current.Properties.ContainsKey("theme"))
            {
                // The theme is stored as a string; a non-string value gives null, which
                // Convert.ToBoolean turns into false.
                switchTheme = Convert.ToBoolean(Application.Current.Properties["theme"] as string);
            }
            originalTheme = switchTheme;
            // True selects Wheat, and any other value selects the fixed hex colour.
            PopupGrid.BackgroundColor = switchTheme ? Color.Wheat : Color.FromHex("#DBEDFF");
        }

        public void UpdateSliderValues()
        {
            ColumnSlider.Value = appdata.CardColumns;
            SpacingSlider.Value = appdata.CardSpacing;
            FontSizeSlider.Value = appdata.CardFontSize;


            ColumnValue.Text = appdata.CardColumns + " " + Languages.Columns;
            SpacingValue.Text = appdata.CardSpacing.ToString();
            FontSizeValue.Text = fontSizeNames[appdata.CardFontSize];
        }

        private void ColumnSlider_ValueChanging(object sender, ValueEventArgs e)
        {
            // The cast truncates toward zero, so a slider value of 3.7 gives 3 columns and a label
            // of 3 followed by the localized word.
            var cardsPerRow = (int)e.Value;

            ColumnValue.Text = cardsPerRow + " " + Languages.Columns;

            appdata.CardColumns = cardsPerRow;

            // A new object carries all three settings, so the page receives a complete layout that
            // combines the new column count with the spacing and font size already in AppData.
            var cardData = new CardLayoutData
            {
                numColumns = cardsPerRow,
                contentSpacing = appdata.CardSpacing,
                fontSize = appdata.CardFontSize
            };
            dashboardPage.CardLayoutObj = cardData;
        }

        private void SpacingSlider_ValueChanged(object sender, ValueEventArgs e)
        {
            var spacing = (int)e.Value;

            SpacingValue.Text = spacing.ToString();

            // AppData is updated before the list is refreshed and before the page's layout object
            // is replaced.
            appdata.CardSpacing = spacing;

            listView.RefreshView();

            var cardData = new CardLayoutData
            {
                numColumns = appdata.CardColumns,
                contentSpacing = spacing,
                fontSize = appdata.CardFontSize
            };
            dashboardPage.CardLayoutObj = cardData;
        }

        private void FontSizeSlider_ValueChanged(object sender, ValueEventArgs e)
        {
            int fontSize = (int)e.Value;

            appdata.CardFontSize = fontSize;

            // A value of 16 shows Medium, while 17 has no entry and throws.
            FontSizeValue.Text = fontSizeNames[appdata.CardFontSize];

            listView.RefreshView();

            var cardData = new CardLayoutData
            {
                numColumns = appdata.CardColumns,
                contentSpacing = appdata.CardSpacing,
                fontSize = fontSize
            };
            dashboardPage.CardLayoutObj = cardData;
        }

        /// <summary>
        /// Sets the binding context once the view has been loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ViewLifecycleEffect_OnLoaded(object sender, EventArgs e)
        {
            // XAML bindings in this view resolve against the shared AppData once the view has
            // loaded.
            BindingContext = appdata;
        }
    }
}
