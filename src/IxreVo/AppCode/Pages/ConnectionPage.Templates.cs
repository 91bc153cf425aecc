/*
 * Builds the connection page's visual tree from its XAML, keeps references to its named elements,
 * and supplies two code-built list cell templates for company entries plus a lookup for value
 * converters. The XAML load must run before the name lookups, because FindByName searches the name
 * scope that loading fills. Both templates bind a label to the item's CompanyInfo. The option
 * template draws a light gray, slightly transparent card whose text color comes from the converter
 * stored under the key TextAlt. The selection template draws a DodgerBlue card with white text.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreVo
{
    public partial class ConnectionPage : global::Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// A name that the XAML does not declare yields null from FindByName, so code using these
        /// fields depends on the names here matching the markup exactly.
        /// </summary>
        private void __InitComponentRuntime() {
            // Loading fills the page's name scope, so every lookup below would find nothing if it
            // ran before this call.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof(ConnectionPage));
            // These two are the XAML-declared templates, distinct objects from those
            // CreateOptionTemplate and CreateSelectionTemplate build in code.
            templateOption = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.DataTemplate> (this, "templateOption");
            templateSelection = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.DataTemplate> (this, "templateSelection");
            TotalGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid> (this, "TotalGrid");
            BannerRow = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.RowDefinition> (this, "BannerRow");
            MenuBanner = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid> (this, "MenuBanner");
            LogoColumn = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ColumnDefinition> (this, "LogoColumn");
            IndicatorColumn = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ColumnDefinition> (this, "IndicatorColumn");
            OptionsColumn = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ColumnDefinition> (this, "OptionsColumn");
            E2Logo = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton> (this, "E2Logo");
            ActivityIndicator = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ActivityIndicator> (this, "ActivityIndicator");
            Options = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton> (this, "Options");
            ConnectionGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid> (this, "ConnectionGrid");
            LoginInfo = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ScrollView> (this, "LoginInfo");
            CompanyGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid> (this, "CompanyGrid");
            CompanyLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> (this, "CompanyLabel");
            listView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.ListView.XForms.SfListView> (this, "listView");
            Undo = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton> (this, "Undo");
            Minus = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton> (this, "Minus");
            Plus = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton> (this, "Plus");
            Server = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.CustomEntry> (this, "Server");
            APIKey = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.CustomEntry> (this, "APIKey");
            TerminalLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> (this, "TerminalLabel");
            Terminal = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.CustomEntry> (this, "Terminal");
            UserName = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.CustomEntry> (this, "UserName");
            Password = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.CustomEntry> (this, "Password");
            Controls = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout> (this, "Controls");
            Scanner = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton> (this, "Scanner");
            Connect = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton> (this, "Connect");
            ControlsDimmer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView> (this, "ControlsDimmer");
            Eula = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.PopupEULA> (this, "Eula");
        }

        /// <summary>
        /// The factory lambda runs once for each cell created, so every cell gets its own label and
        /// frame instead of sharing one instance.
        /// </summary>
        private DataTemplate CreateOptionTemplate() {
            return new DataTemplate(() => {
                var label = new CustomLabel {
                    FontName = "Gotham-Bold",
                    FontSize = 18d,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    MaxLines = 1,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, "CompanyInfo");
                // Binding to "." passes the whole item to the converter. Because FindConverter is
                // called inside the factory, the lookup repeats for every new cell and uses
                // whatever resource is under TextAlt at that moment.
                label.SetBinding(Label.TextColorProperty, new Binding(".", converter: FindConverter("TextAlt")));

                // An opacity of 0.95 lets whatever is behind the gray card show through faintly.
                var frame = new Frame {
                    Margin = new Thickness(0d),
                    Padding = new Thickness(10d),
                    BackgroundColor = Color.FromRgb(237, 237, 237),
                    CornerRadius = 10f,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HasShadow = false,
                    IsClippedToBounds = true,
                    Opacity = 0.95,
                    Content = label
                };

                return new ViewCell { View = frame };
            });
        }

        /// <summary>
        /// This differs from the option template only in its fixed look: a DodgerBlue card, white
        /// text with no converter and full opacity. This makes these cells contrast with the gray
        /// option cells.
        /// </summary>
        private DataTemplate CreateSelectionTemplate() {
            return new DataTemplate(() => {
                var label = new CustomLabel {
                    FontName = "Gotham-Bold",
                    FontSize = 18d,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    MaxLines = 1,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, "CompanyInfo");

                var frame = new Frame {
                    Margin = new Thickness(0d),
                    Padding = new Thickness(10d),
                    BackgroundColor = Color.DodgerBlue,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    CornerRadius = 10f,
                    HasShadow = false,
                    IsClippedToBounds = true,
                    Content = label
                };

                return new ViewCell { View = frame };
            });
        }

        /// <summary>
        /// Page resources are checked before application resources, so a page entry with the same
        /// key hides the application one. If a key is found at the page level but its value is not
        /// an IValueConverter, the as cast yields null and the search stops there, without falling
        /// back to the application dictionary. Null is also returned when neither dictionary holds
        /// the key.
        /// </summary>
        private IValueConverter FindConverter(string key) {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value as IValueConverter;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }
    }
}
