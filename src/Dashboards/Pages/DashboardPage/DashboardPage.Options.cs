/*
 * Shows the dashboard's options menu, acts on the chosen entry, and refreshes the current panel
 * from the service. The options flow blocks page input and pushes a PopupDialog. It waits on the
 * dialog's PageClosedTask for the picked label and pops the dialog. It then opens connection info,
 * pushes the About page, or runs a second popup whose split ratio is stored in dashSettings and
 * persisted as JSON.
 */
using IxreVo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dashboards
{
    public partial class DashboardPage : ContentPage
    {
        private async Task HandleOptionsDelegate(params object[] args)
        {
           
                // Stops the page from taking touches while the popups are in progress; it is
                // turned back on at the end of the method.
                InputTransparent = true;

                List<string> optionsList = new List<string>() { Languages.ConnectionInfo, Languages.About + " " + Languages.AppNameDashboards };
                if (isSplit)
                {
                    // Index 1 places the split entry between the connection and About entries.
                    optionsList.Insert(1, Languages.AdjustSplit);
                }

                OptionsView optionsView = new OptionsView(optionsList, null, null);
                var optionsPopup = new PopupDialog<string>(optionsView, false, false);

                // Completes the popup's task with the tapped label; TrySetResult ignores any tap
                // after the first.
                optionsView.OptionEventHandler += delegate (object str, EventArgs obj) { optionsPopup.PageClosedTaskCompletionSource.TrySetResult(((string)str)); };
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(optionsPopup);
                string option = await (optionsPopup.PageClosedTask);

                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();


                // Matching uses the same localized strings built for the list, so labels and
                // branches must stay identical.
                if (option == Languages.ConnectionInfo)
                {
                    rootPage.GoToConnectionInfo();

                }
                else if (option == Languages.About + " " + Languages.AppNameDashboards)
                {
                    // The licence agreement is enabled only when Service.APIVersion is at least 6.
                    AboutPage aboutPage = new AboutPage() { IsLicenceAgreementEnable = Service.APIVersion >= 6 };
                    aboutPage.Initialize(Languages.AppNameDashboards, ".Assets.Common.E2Logo.svg");
                    await Navigation.PushAsync(aboutPage);

                }
                else if (option == Languages.AdjustSplit)
                {
                    SplitAdjusterView dialog = new SplitAdjusterView(ContentGrid.Height, ContentGrid.Width);
                    var adjustSplitPopup = new PopupDialog<double>(dialog, false, false);
                    // Marks the view as closing before handing the chosen ratio to the awaiting
                    // code.
                    dialog.ClosedEventHandler += delegate (object db, EventArgs obj) { dialog.closing = true; adjustSplitPopup.PageClosedTaskCompletionSource.TrySetResult((double)db); };
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(adjustSplitPopup);
                    double ratio = await adjustSplitPopup.PageClosedTask;
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                    CheckNullOuterSettings();
                    // Creates a SplitRatios entry for the current orientation and device key if
                    // none exists, so the assignment below has a target.
                    if (!dashSettings[_APIDashPanelKey].SplitRatiosDict.ContainsKey(_orientationDeviceSplitKey))
                    {
                        dashSettings[_APIDashPanelKey].SplitRatiosDict[_orientationDeviceSplitKey] = new SplitRatios();
                    }
                    dashSettings[_APIDashPanelKey].SplitRatiosDict[_orientationDeviceSplitKey].GetSetValue = ratio;

                    // The whole settings dictionary is rewritten to the "dashSettings" property
                    // and saved, not just the changed ratio.
                    var serialized = JsonConvert.SerializeObject(dashSettings);
                    Xamarin.Forms.Application.Current.Properties["dashSettings"] = serialized;
                    await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                }
            
            InputTransparent = false;
        }
        private async void RefreshPanel_Clicked(object sender, EventArgs e)
        {
            // The refresh work runs through rootPage.TryCatch instead of directly in this async
            // void handler.
            await rootPage.TryCatch(RefreshPanel_ClickedDelegate);

           
        }
        private async Task RefreshPanel_ClickedDelegate(params object[] args)
        {
           
                ShowHideBusy(true);
                // The refresh call is made through rootPage.AttemptServiceCall with the dashboard
                // and panel IDs and the iOS flag, and its response goes to HandleData tagged as a
                // RefreshPanel update.
                await HandleData(await rootPage.AttemptServiceCall<ServerResponse<string>>(Service.RefreshDashboardPanel<string>, CurrentPanel.DashID, CurrentPanel.PanelID, isiOS), JSFunction.RefreshPanel);
            
        }
    }
}
