/*
 * Shows a popup whose tab view holds the card contents and card controls views, with Close, Save
 * and Default buttons that hand off to the DashboardPage found on the navigation stack. Once the
 * loaded effect fires, it sizes the tab view to the taller child and moves both children out of
 * PopupGrid into the tabs. If the device orientation differs from the one at construction, it
 * restores the original panel columns, reloads persisted dashboard settings and raises the page's
 * popup event. Restore Defaults only acts when the dashboard settings already hold an entry for
 * the current panel key.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

using Newtonsoft.Json;

using System.Diagnostics;

using IxreVo;

namespace Dashboards
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardTabView : ContentView
    {
        /// <summary>
        /// Captured once at construction as portrait (height greater than width), so SizeChanged
        /// compares against the starting orientation.
        /// </summary>
        private bool originalPopupOrientiation = Application.Current.MainPage.Height > Application.Current.MainPage.Width;
        /// <summary>
        /// Set by EnableDisableRestoreDefaultsButton; while false, Default_Clicked ignores taps.
        /// </summary>
        private bool RestoreDefaultIsEnabled;

        /// <summary>
        /// Re-queried on every access; First throws if no DashboardPage is on the navigation stack.
        /// </summary>
        public DashboardPage dashboardPage => (DashboardPage)Application.Current.MainPage.Navigation.NavigationStack.Where(x => x.GetType() == typeof(DashboardPage)).First();

        /// <summary>
        /// Assumes the root of the navigation stack is a NavigationScreen, otherwise the cast
        /// throws.
        /// </summary>
        private NavigationScreen rootPage = (NavigationScreen)Application.Current.MainPage.Navigation.NavigationStack[0];

        public AppData appdata => (AppData)rootPage.BindingContext;

        public CardTabView()
        {
            InitializeComponent();

            SizeChanged += CardTabView_SizeChanged;

            Close.Clicked += Cancel_Clicked;
            Save.Clicked += Save_Clicked;
            Default.Clicked += Default_Clicked;

        }

        private async void CardTabView_SizeChanged(object sender, EventArgs e)
        {
            // Created at 400x800 (portrait true) and rotated to 800x400 (false), the values differ
            // and the popup state is reset.
            if ((Application.Current.MainPage.Height > Application.Current.MainPage.Width) != originalPopupOrientiation)
            {
                // A new list is built from the originals, so later edits to PanelColumns do not
                // change CardContentsView.originalPanelColumns.
                appdata.PanelColumns = new List<PanelColumn>(CardContentsView.originalPanelColumns);

                // Unsaved edits are dropped by reloading the stored JSON; without the key,
                // dashSettings is left as it is.
                if (Application.Current.Properties.ContainsKey("dashSettings"))
                {
                    string jsonString = Application.Current.Properties["dashSettings"] as string;
                    dashboardPage.dashSettings = JsonConvert.DeserializeObject<Dictionary<string, DashboardSettings2>>(jsonString);
                }

                dashboardPage.PopupEventHandler.Invoke("", null);
            }
        }

        async void ViewLifecycleEffect_OnLoaded(object sender, EventArgs e)
        {
            // Wait for Effect to load
            if (dashboardPage.isiOS)
                await Task.Delay(50);
            else
                await Task.Delay(150);

            // TabView must be set to Max Height of Controls or Content
            if (CardControlsView.Height > CardContentsView.Height)
                TabView.HeightRequest = TabView.TabHeight + CardControlsView.Height;
            else
                TabView.HeightRequest = TabView.TabHeight + CardContentsView.Height;


            // Load CardControlsView and CardContentsView into TabView
            PopupGrid.Children.Remove(CardControlsView);
            // Both views are removed from PopupGrid before being set as tab content, since a view
            // can have only one parent.
            PopupGrid.Children.Remove(CardContentsView);
            Tab0.Content = CardContentsView;
            Tab1.Content = CardControlsView;

            // Full size with Effect
            CardContentsView.VerticalOptions = CardControlsView.VerticalOptions = LayoutOptions.Fill;

            // Show Controls or Contents
            CardContentsView.Opacity = CardControlsView.Opacity = 1;

            // Runs after the move so the button state reflects the settings when the tabs first
            // appear.
            EnableDisableRestoreDefaultsButton();
        }

        void EnableDisableRestoreDefaultsButton()
        {
            string coreKey = dashboardPage._APIDashPanelKey;
            _ = dashboardPage._orientationDeviceSplitKey;

            // An entry under this key means saved customisations exist that can be reset.
            if (dashboardPage.dashSettings.ContainsKey(coreKey))
            {
                Default.Opacity = 1.0;
                RestoreDefaultIsEnabled = true;
                Trace.WriteLine("'Restore Defaults' ENABLED");
            }
            else
            {
                // The button is only dimmed, not disabled, so taps still reach Default_Clicked.
                Default.Opacity = 0.5;
                RestoreDefaultIsEnabled = false;
                Trace.WriteLine("'Restore Defaults' DISABLED");
            }
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            // Prevent event pile-up
            InputTransparent = true;

            // InputTransparent stays true here; the view is not re-enabled after cancelling.
            dashboardPage.CardTabsCancel(CardControlsView.originalSettings, CardContentsView.originalPanelColumns);
        }

        private async void Default_Clicked(object sender, EventArgs e)
        {
            if (RestoreDefaultIsEnabled)
            {
                // Restore Default Confirmation
                if (await Application.Current?.MainPage?.DisplayAlert(Languages.Confirm, Languages.ConfirmRestoreDefaults, Languages.Yes, Languages.No))
                {
                    // So they can't spam us
                    InputTransparent = true;

                    // Save Cancel variables then go back into Dashboard
                    dashboardPage.CardTabsDefault();

                    // Update CardControlsViw Sliders
                    CardControlsView.UpdateSliderValues();

                    // Input is re-enabled only after a confirmed restore, so the popup stays
                    // usable.
                    InputTransparent = false;
                }
            }
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            // Left true after saving, which blocks repeated taps while CardTabsSave runs.
            InputTransparent = true;

            // Save Cancel variables then go back into Dashboard
            await dashboardPage.CardTabsSave();

        }
    }

}
