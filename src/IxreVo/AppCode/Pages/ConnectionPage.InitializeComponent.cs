/*
 * Builds the connection page's visual tree in code: a banner with logo, busy spinner and options
 * button; a company list with reset, delete and add buttons; bound entry fields for server, key,
 * an initially hidden terminal, user and password; and scanner and connect buttons. The page grid
 * sits in an AbsoluteLayout with a hidden EULA popup above it, both filling the page. Clicks and
 * text changes go to the page's own handlers. NavObscured and NavRevealed switch Connect and the
 * company list off and on together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace IxreVo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectionPage : ContentPage
    {
        /// <summary>
        /// The templates are kept in fields so the list view uses the same instances that are
        /// registered in Resources.
        /// </summary>
        private DataTemplate templateOption;
        private DataTemplate templateSelection;
        private Grid TotalGrid;
        private RowDefinition BannerRow;
        private Grid MenuBanner;
        private ColumnDefinition LogoColumn;
        private ColumnDefinition IndicatorColumn;
        private ColumnDefinition OptionsColumn;
        private SVGImageButton E2Logo;
        private ActivityIndicator ActivityIndicator;
        private SVGImageButton Options;
        private Grid ConnectionGrid;
        private ScrollView LoginInfo;
        private Grid CompanyGrid;
        private Label CompanyLabel;
        private Syncfusion.ListView.XForms.SfListView listView;
        private SVGImageButton Undo;
        private SVGImageButton Minus;
        private SVGImageButton Plus;
        private CustomEntry Server;
        private CustomEntry APIKey;
        private Label TerminalLabel;
        private CustomEntry Terminal;
        private CustomEntry UserName;
        private CustomEntry Password;
        private StackLayout Controls;
        private SVGImageButton Scanner;
        private SVGImageButton Connect;
        /// <summary>
        /// The dimmer starts hidden and fully transparent, and it spans both rows of TotalGrid, so
        /// once shown it covers the banner as well as the form.
        /// </summary>
        private BoxView ControlsDimmer;
        /// <summary>
        /// The popup is added after pageGrid, so it draws on top, and it fills the whole page
        /// through proportional bounds of 0, 0, 1, 1.
        /// </summary>
        private PopupEULA Eula;

        private void InitializeComponent()
        {
            var common = new CommonManipulator();
            var lang = new LanguageManipulator();

            templateOption = CreateOptionTemplate();
            templateSelection = CreateSelectionTemplate();

            Resources = new ResourceDictionary
            {
                { "Common", common },
                { "Lang", lang },
                { "Sizing", new LabelSizing() },
                { "TextAlt", new TextColorAlternator() },
                { "templateOption", templateOption },
                { "templateSelection", templateSelection }
            };

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            BackgroundColor = Color.DodgerBlue;

            // Banner
            BannerRow = new RowDefinition { Height = new GridLength(.07, GridUnitType.Star) };
            LogoColumn = new ColumnDefinition { Width = GridLength.Star };
            IndicatorColumn = new ColumnDefinition { Width = GridLength.Star };
            OptionsColumn = new ColumnDefinition { Width = GridLength.Star };

            E2Logo = CreateSvgButton(Color.Transparent, common, "E2LogoReversed");
            E2Logo.SetValue(ViewButtonBase.ClickDisabledProperty, true);
            E2Logo.HorizontalOptions = LayoutOptions.Start;

            ActivityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsRunning = false,
                IsVisible = false,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.White
            };

            Options = CreateSvgButton(Color.Transparent, common, "Options");
            Options.Clicked += HandleOptions;
            Options.HorizontalOptions = LayoutOptions.Center;

            MenuBanner = new Grid
            {
                Padding = new Thickness(20, 5, 10, 5),
                BackgroundColor = Color.DodgerBlue,
                ColumnDefinitions =
                {
                    LogoColumn,
                    IndicatorColumn,
                    new ColumnDefinition { Width = GridLength.Star },
                    OptionsColumn
                }
            };
            MenuBanner.Children.Add(E2Logo, 0, 0);
            MenuBanner.Children.Add(ActivityIndicator, 1, 0);
            MenuBanner.Children.Add(Options, 3, 0);

            // Company selection
            CompanyLabel = CreateHeading("Company");

            listView = new Syncfusion.ListView.XForms.SfListView
            {
                AutoFitMode = Syncfusion.ListView.XForms.AutoFitMode.Height,
                ItemSpacing = new Thickness(1),
                ItemTemplate = templateOption,
                SelectedItemTemplate = templateSelection,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Single,
                LayoutManager = new Syncfusion.ListView.XForms.GridLayout { SpanCount = 1 }
            };

            Undo = CreateSvgButton(Color.FromHex("#7BC026"), lang, "ResetGreen_Landscape");

            Minus = CreateSvgButton(Color.FromHex("#FF4000"), lang, "Delete_Landscape");
            Minus.HorizontalOptions = LayoutOptions.Center;

            Plus = CreateSvgButton(Color.FromHex("#1E90FF"), lang, "New_Landscape");
            Plus.HorizontalOptions = LayoutOptions.Center;

            var companyButtons = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(100) },
                    new ColumnDefinition { Width = new GridLength(100) },
                    new ColumnDefinition { Width = new GridLength(100) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            companyButtons.Children.Add(Undo, 1, 0);
            companyButtons.Children.Add(Minus, 2, 0);
            companyButtons.Children.Add(Plus, 3, 0);

            CompanyGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(100) },
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = new GridLength(2) }
                }
            };
            CompanyGrid.Children.Add(CompanyLabel, 0, 0);
            CompanyGrid.Children.Add(listView, 0, 1);
            CompanyGrid.Children.Add(companyButtons, 0, 2);

            var companyFrame = new Frame
            {
                Padding = new Thickness(5),
                BackgroundColor = Color.Transparent,
                CornerRadius = 5,
                HasShadow = false,
                OutlineColor = Color.Gray,
                Content = CompanyGrid
            };

            // Login details
            Server = CreateEntry("Server");
            APIKey = CreateEntry("APIKey");

            TerminalLabel = CreateHeading("Terminal");
            TerminalLabel.IsVisible = false;
            Terminal = CreateEntry("Terminal");
            Terminal.IsVisible = false;

            UserName = CreateEntry("UserName");
            Password = CreateEntry("Password");
            Password.IsPassword = true;

            LoginInfo = new ScrollView
            {
                VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        companyFrame,
                        CreateHeading("Server"),
                        Server,
                        CreateHeading("APIKey"),
                        APIKey,
                        TerminalLabel,
                        Terminal,
                        CreateHeading("UserName"),
                        UserName,
                        CreateHeading("Password"),
                        Password
                    }
                }
            };

            // Actions
            Scanner = CreateSvgButton(Color.FromHex("#565656"), common, "QR");
            Scanner.Clicked += ShowScanDialog;
            Scanner.HeightRequest = 100;
            Scanner.HorizontalOptions = LayoutOptions.Center;

            Connect = CreateSvgButton(Color.FromHex("#88B980"), lang, "Connect");
            Connect.Clicked += Navigate;
            Connect.HeightRequest = 100;
            Connect.HorizontalOptions = LayoutOptions.Center;
            Connect.Opacity = 0.5;

            Controls = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new StackLayout
                    {
                        Spacing = 10,
                        Children = { Scanner, Connect }
                    }
                }
            };

            ConnectionGrid = new Grid
            {
                Margin = new Thickness(10),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            ConnectionGrid.Children.Add(LoginInfo, 0, 0);
            ConnectionGrid.Children.Add(Controls, 1, 0);

            ControlsDimmer = new BoxView
            {
                BackgroundColor = Color.Black,
                IsVisible = false,
                Opacity = 0
            };

            TotalGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions =
                {
                    BannerRow,
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            TotalGrid.Children.Add(MenuBanner, 0, 0);
            TotalGrid.Children.Add(ConnectionGrid, 0, 1);
            TotalGrid.Children.Add(ControlsDimmer, 0, 1, 0, 2);

            var pageGrid = new Grid { Children = { TotalGrid } };
            AbsoluteLayout.SetLayoutBounds(pageGrid, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(pageGrid, AbsoluteLayoutFlags.All);

            Eula = new PopupEULA { IsVisible = false };
            Eula.SetValue(PopupEULA.IsReadOnlyProperty, false);
            AbsoluteLayout.SetLayoutBounds(Eula, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(Eula, AbsoluteLayoutFlags.All);

            Content = new AbsoluteLayout
            {
                BackgroundColor = Color.White,
                Children = { pageGrid, Eula }
            };
        }

        private SVGImageButton CreateSvgButton(Color background, IValueConverter converter, string imageName)
        {
            var button = new SVGImageButton { VerticalOptions = LayoutOptions.Center };
            button.SetValue(ViewButtonBase.ButtonBackgroundColorProperty, background);
            // The path "." binds to the button's own BindingContext, and the converter gets
            // imageName as its parameter to produce the image name.
            button.SetBinding(SVGImageButton.SVGImageNameProperty, new Binding(".", converter: converter, converterParameter: imageName));
            return button;
        }

        private Label CreateHeading(string textKey)
        {
            // The translated text is assigned once rather than bound, so it is fixed when the
            // label is built.
            return new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.Start,
                Text = (string)new TranslateExtension { Text = textKey }.ProvideValue(null),
                VerticalOptions = LayoutOptions.Center
            };
        }

        private CustomEntry CreateEntry(string path)
        {
            var entry = new CustomEntry();
            // The two-way binding writes typed text back to the BindingContext, and every entry
            // also reports changes to Common_TextChanged.
            entry.SetBinding(Entry.TextProperty, path, BindingMode.TwoWay);
            entry.TextChanged += Common_TextChanged;
            return entry;
        }

#region NAVIGATION

        // Called by the page behind modals that indicate processing to disable user functions
        public void NavObscured()
        {
            Connect.IsClickDisabled = true;
            listView.IsEnabled = false;
        }

        // Called by the page behind modals that indicate processing to enable user functions
        public void NavRevealed()
        {
            Connect.IsClickDisabled = false;
            listView.IsEnabled = true;
        }

        // Tidy's up the UI if the user insists on pressing the back button at some ridiciulous pace.
        // It does so using the same ActivityIndicator that hides/shows for other async methods.
        protected override bool OnBackButtonPressed()
        {
            // This stops the banner spinner and re-enables the inputs before the default back
            // handling runs.
            ActivityIndicator.IsRunning = false;
            NavRevealed();
            return base.OnBackButtonPressed();
        }
#endregion
    }
}
