/*
 * Builds the about screen in code. The constructor lays out the logo, the name, the detail lines
 * and a hidden licence button in a scroll view, and Initialize must be called afterwards to fill
 * them. When IsLicenceAgreementEnable makes the button visible, tapping it downloads the licence
 * PDF through the root NavigationScreen's service. The PDF is then shown in a read-only popup
 * until its close command runs.
 */
using System;
using System.IO;
using System.Reflection;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace IxreVo
{
    // App name, logo, version, copyright and API levels; optionally the licence agreement (read-only).
    public class AboutPage : ContentPage
    {
        private readonly Label AppName = new Label { FontSize = 28, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center };
        private readonly SVG Logo = new SVG { HeightRequest = 100 };
        private readonly StackLayout Details = new StackLayout { HorizontalOptions = LayoutOptions.Center };
        private readonly Button LicenceAgreement = new Button { Text = "Licence agreement", IsVisible = false };

        public bool IsLicenceAgreementEnable
        {
            get => LicenceAgreement.IsVisible;
            set => LicenceAgreement.IsVisible = value;
        }

        private NavigationScreen rootPage => (NavigationScreen)Application.Current.MainPage.Navigation.NavigationStack[0];

        public AboutPage()
        {
            LicenceAgreement.Clicked += ShowLicenceAgreement;
            Content = new ScrollView
            {
                Content = new StackLayout { Padding = 20, Spacing = 10, Children = { Logo, AppName, Details, LicenceAgreement } }
            };
        }

        /// <summary>
        /// Each call adds another set of detail labels. The logo resource is the executing
        /// assembly's name joined directly to logoResourceSuffix, so the suffix must carry its own
        /// leading dot.
        /// </summary>
        public void Initialize(string appName, string logoResourceSuffix)
        {
            AppName.Text = appName;
            Logo.SetValue(SVG.SVGImageNameProperty, Assembly.GetExecutingAssembly().GetName().Name + logoResourceSuffix);
            // The CurrentAPI, ShopAPIMin, ShopAPIMax and ShopBuild keys must already exist,
            // because the indexer throws on a missing key. A CurrentAPI value that is not a string
            // shows as an empty line.
            var properties = Application.Current.Properties;
            foreach (string line in new[]
            {
                "Version: " + DependencyService.Get<IBuildVersion>().GetVersion(),
                $"© {DateTime.Now.Year} Dramerex Industrial Software Corp.",
                properties["CurrentAPI"] as string,
                "Shop API: " + properties["ShopAPIMin"] + " - " + properties["ShopAPIMax"],
                "Shop build: " + properties["ShopBuild"]
            })
                Details.Children.Add(new Label { Text = line, HorizontalOptions = LayoutOptions.Center });
        }

        private async void ShowLicenceAgreement(object sender, EventArgs e)
        {
            var eula = new PopupEULA { IsReadOnly = true, PDFStream = await rootPage.TryCatch<Stream>(rootPage.Service.DownloadEulaPDF) };
            var popup = new PopupDialog<string>(eula);
            // The close command completes the task with an empty string; only after that does the
            // root page pop the popup.
            eula.CloseCommand = new Command(() => popup.PageClosedTaskCompletionSource.TrySetResult(""));
            await PopupNavigation.Instance.PushAsync(popup);
            await popup.PageClosedTask;
            await rootPage.PopPopup();
        }
    }
}
