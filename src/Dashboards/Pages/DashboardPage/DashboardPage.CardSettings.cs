using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxreVo;
using System.Runtime.CompilerServices;
using Syncfusion.DataSource;
using static Dashboards.DashboardsServiceManager;
using Rg.Plugins.Popup.Services;

using Newtonsoft.Json;

namespace Dashboards
{
    public partial class DashboardPage : ContentPage
    {
        /// <summary>
        /// Loads the save card settings.
        /// </summary>
        /// <returns><c>true</c>, if save card settings was loaded, <c>false</c> otherwise.</returns>
        /// <param name="def">Whether to use default or not.</param>
        public bool LoadSavedCardSettings(bool def = false)
        {
            // update the dash settings key
            UpdateTopLevelKey();

            // Rebuilds the columns from columnsFromShop (HeaderText becomes FieldName,
            // DisplayBindingField becomes BindingPropertyName). Saved CardContents replace them
            // when present.
            if(fromHandleData)
            {
                appdata.PanelColumns = new List<PanelColumn>();

                foreach (dynamic col in columnsFromShop)
                {
                    appdata.PanelColumns.Add(new PanelColumn() { FieldName = col.HeaderText, BindingPropertyName = col.DisplayBindingField });
                }
                if (dashSettings.ContainsKey(_APIDashPanelKey) && dashSettings[_APIDashPanelKey].CardContents != null)
                    appdata.PanelColumns = dashSettings[_APIDashPanelKey].CardContents;
            }

            // The layout values are copied whether or not the columns were rebuilt.
            appdata.CardColumns = CardLayoutObj.numColumns;
            appdata.CardFontSize = CardLayoutObj.fontSize;
            appdata.CardSpacing = CardLayoutObj.contentSpacing;
            // Always returns true.
            return true;
        }

        /// <summary>
        /// Handle tab cancel event. 
        /// </summary>
        /// <param name="originalCardLayoutObj">Original card layout object string.</param>
        public void CardTabsCancel(string originalCardLayoutObj, List<PanelColumn> originalPanels)
        {
            //iOS doesn't properly reset the order of columns on reopen, have to maintain original state
            appdata.PanelColumns = new List<PanelColumn>(originalPanels);

            // A null original means there is nothing to revert to.
            if (originalCardLayoutObj != null)
            {
                // Compares JSON text: the layout is reverted only when it now serializes
                // differently from the saved original.
                if (JsonConvert.SerializeObject(CardLayoutObj) != originalCardLayoutObj)
                {
                    // if the save was not committed, revert changes to before you opened this
                    CardLayoutData layoutData =
                                JsonConvert.DeserializeObject<CardLayoutData>(originalCardLayoutObj);
                    CardLayoutObj = layoutData;
                    // Pushes the reverted layout back into appdata.
                    LoadSavedCardSettings(false);
                }
            }

            // close popup
            PopupEventHandler.Invoke("", new EventArgs());
        }

        /// <summary>
        /// Cards the tabs default.
        /// </summary>
        /// <returns>The tabs default.</returns>
        public async Task CardTabsDefault()
        {
            var panels = new List<PanelColumn>();

            foreach (dynamic col in columnsFromShop)
            {
                panels.Add(new PanelColumn() { FieldName = col.HeaderText, BindingPropertyName = col.DisplayBindingField });
            }
            appdata.PanelColumns = new List<PanelColumn>(panels);
            
            // Dropping the split entry and the saved contents makes later loads fall back to the
            // shop columns.
            if(dashSettings[_APIDashPanelKey].CardControlsDict.ContainsKey(_orientationDeviceSplitKey))
            {
                dashSettings[_APIDashPanelKey].CardControlsDict.Remove(_orientationDeviceSplitKey);
            }
            dashSettings[_APIDashPanelKey].CardContents = null;

            LoadSavedCardSettings(false);

            // rebind listview in case user switched to card before applying
            RenewListViewWithData();

            // close popup
            PopupEventHandler.Invoke("", new EventArgs());
        }

        /// <summary>
        /// Handle tab save event. 
        /// </summary>
        /// <returns>The tabs save.</returns>
        public async Task CardTabsSave()
        {
            //order is currently stored in appdata.PanelColumns, dashSettings[APIDashPanelKey] syncs when you swipe
            // maintain old settings not related to card view
            if (!dashSettings.ContainsKey(_APIDashPanelKey))
            {
                // Creates settings for a dashboard that has none yet.
                dashSettings[_APIDashPanelKey] = new DashboardSettings2();
            }
            // Stores the same list object, not a copy.
            dashSettings[_APIDashPanelKey].CardContents = appdata.PanelColumns;

            // save changes to storage
            string dashSetJSON = Newtonsoft.Json.JsonConvert.SerializeObject(dashSettings);
            // The whole settings dictionary is kept as one JSON property.
            Application.Current.Properties["dashSettings"] = dashSetJSON;
            await Application.Current.SavePropertiesAsync();

            // rebind listview in case user switched to card before applying
            RenewListViewWithData();

            // close popup
            PopupEventHandler.Invoke("", new EventArgs());
        }

        /// <summary>
        /// Verifies that the user has access to this dashboard
        /// </summary>
        /// <returns>true if user has dashboard access</returns>
        async Task<bool> CheckDashboardAccess()
        {
            ShowHideBusy(true);
            var response = await rootPage.AttemptServiceCall(Service.CheckDashboardAccess<string>, CurrentPanel.DashID);
            ShowHideBusy(false);
            // The response must carry a boolean HasAccess; otherwise the cast throws.
            return (bool)response.CustomData["HasAccess"];
        }

        /// <summary>
        /// Pops up a dialog telling the user they have no access to this dashboard
        /// </summary>
        /// <returns>nothing</returns>
        async Task ShowAccessDeniedDialog()
        {
            var dialog = new PromptDialog("Access Denied", $"You do not have access to view data for this dashboard.", null);
            var popup = new PopupDialog<string>(dialog, false);
            dialog.OptionEventHandler += (str, obj) =>
            {
                // Whichever option is chosen closes the dialog.
                popup.PageClosedTaskCompletionSource.TrySetResult((string)str);
            };
            await PopupNavigation.Instance.PushAsync(popup);
            await popup.PageClosedTask;
            // Pops only if something is left, since the dialog may already be gone.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                await PopupNavigation.Instance.PopAsync();
        }
    }
}
