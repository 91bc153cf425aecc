/*
 * Declares the named XAML elements that DashboardPage keeps as fields, and the loader classes for
 * its item templates. Each loader holds the page in root and builds content from one of the page's
 * templates: DashItemTemplateLoader from TitleTemplate, and DashItemSelectedTemplateLoader from
 * HeaderTemplate. root must be set before a loader is used, because each load reads a template
 * through it.
 */
using IxreVo;
using Syncfusion.SfNavigationDrawer.XForms;
using Xamarin.Forms;

namespace Dashboards
{
    // The named elements and template loaders of DashboardPage.InitializeComponent.
    public partial class DashboardPage
    {
        private ResourceDictionary ResourceDict;
        private DataTemplate DashItemTemplate, DashItemSelectedTemplate, ExpandableTemplate;
        private Grid TotalGrid, MenuBanner, TitleGrid, ControlGrid, ContentContainerGrid, ContentGrid, ListViewGrid;
        private RowDefinition BannerRow, ControlRow, WebViewRow;
        private ColumnDefinition LogoColumn, IndicatorColumn, HomeColumn, OptionsColumn, ControlColumn, WebViewColumn;
        private SVGImageButton E2Logo, CardControls, Options, DashTab, ShowSplitLandscape, ShowDataLandscape, ShowPanelLandscape, RefreshPanelLandscape, RefreshPanel;
        private ActivityIndicator ActivityIndicator;
        private SfNavigationDrawer Drawer;
        private StackLayout LabelStack, TextButtons, CircleButtons;
        private Label HeaderLabel, AsOfDate;
        private BoxView ControlBorder, ScreenDimmer;
        private Frame ShowSplit, ShowData, ShowPanel, NoResults;
        private WebView webview;
        private BindableStackLayout BStack;

        private sealed partial class DashboardGroupTemplate
        {
            internal object[] parentValues;
            internal DashboardPage root;
        }

        private sealed class DashItemTemplateLoader
        {
            internal object[] parentValues;
            internal DashboardPage root;

            /// <summary>
            /// Creates a new view from TitleTemplate on every call.
            /// </summary>
            internal object LoadDataTemplate() => root.TitleTemplate.CreateContent();
        }

        private sealed class DashItemSelectedTemplateLoader
        {
            internal object[] parentValues;
            internal DashboardPage root;

            /// <summary>
            /// Creates a new view from HeaderTemplate on every call.
            /// </summary>
            internal object LoadDataTemplate() => root.HeaderTemplate.CreateContent();
        }
    }
}
