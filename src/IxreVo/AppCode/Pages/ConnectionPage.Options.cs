/*
 * Runs the options menu on the connection page. HandleOptions shows a popup offering a language
 * change and an About entry, waits for the chosen string, closes the popup, then opens either the
 * language picker or an About page. Both popups work the same way: the view's event completes the
 * popup's task, and the awaiting method resumes with that string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Syncfusion.SfNavigationDrawer.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Permissions;
using Rg.Plugins.Popup.Services;
namespace IxreVo
{
    public partial class ConnectionPage : ContentPage
    {
        async Task ShowLanguageOptions()
        {
            ChangeLanguageView view = new ChangeLanguageView();
            PopupDialog<string> popup = new PopupDialog<string>(view);
            view.LanguagesEventHandler += new EventHandler((sender, e) =>
            {
                // TrySetResult ignores events raised after a result is set, so only the first
                // selection is returned.
                popup.PageClosedTaskCompletionSource.TrySetResult((string)sender);
            });
            await PopupNavigation.Instance.PushAsync(popup);
            string language = await popup.PageClosedTask;
            await rootPage.PopPopup();
            // Any choice except Cancel switches the localization, then reloads custom colours and
            // switches the slider to this page type again.
            if (language != Languages.Cancel)
                await rootPage.ChangeLocalization(language, new Func<Task>(async () =>
                    {
                        await rootPage.PageSlider.ReloadCustomColors();
                        await Task.Delay(100);
                        await rootPage.PageSlider.Switch(typeof(ConnectionPage));
                    })
                );
        }

        async void HandleOptions(object sender, EventArgs args)
        {
            OptionsView view = new OptionsView(new List<string>() { Languages.ChangeLanguage, Languages.About + " " + appdata.GetAppName() });
            PopupDialog<string> popup = new PopupDialog<string>(view);
            view.OptionEventHandler += new EventHandler((str, obj) =>
            {
                popup.PageClosedTaskCompletionSource.TrySetResult((string)str);
            });
            await PopupNavigation.Instance.PushAsync(popup);
            string option = await popup.PageClosedTask;
            await rootPage.PopPopup();
            // The About entry is matched by rebuilding the same label text given to the list, app
            // name included.
            if (option == Languages.ChangeLanguage)
            {
                await ShowLanguageOptions();
            }
            else if (option == Languages.About + " " + appdata.GetAppName())
            {
                AboutPage page = new AboutPage();
                page.Initialize(appdata.GetAppName(), ".Assets.Common.E2Logo.svg");
                page.IsLicenceAgreementEnable = false;
                await Navigation.PushAsync(page);
            }
        }
    }
}
