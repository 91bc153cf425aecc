/*
 * Builds the page's resources, item templates, banner, navigation drawer, web view and control
 * buttons in code.
 */
using System;
using IxreVo;
using Syncfusion.SfNavigationDrawer.XForms;
using Xamarin.Forms;

namespace Dashboards
{
    public partial class DashboardPage : ContentPage
    {
        private void InitializeComponent()
        {
            var lang = new LanguageManipulator();
            var common = new CommonManipulator();
            var fontSizing = new LabelSizing();
            var dodgerBlue = new Color(0.11764705926179886, 0.5647059082984924, 1d, 1d);
            var titleBlue = new Color(0d, 0.21568627655506134, 0.40784314274787903, 1d);
            var paleGrey = new Color(0.9215686321258545, 0.9137254953384399, 0.9058823585510254, 1d);

            // Resources
            ResourceDict = new ResourceDictionary();
            this.Resources = ResourceDict;
            ResourceDict.Add("Lang", lang);
            ResourceDict.Add("Common", common);
            ResourceDict.Add("Flip", new FlippedBoolean());
            ResourceDict.Add("FontSizing", fontSizing);
            ResourceDict.Add("TextAlt", new TextColorAlternator());
            ResourceDict.Add("Date", new ToDate());
            ResourceDict.Add("Currency", new ToCurrency());
            ResourceDict.Add("Percent", new ToPercent());

            var dashItemLoader = new DashItemTemplateLoader();
            DashItemTemplate = new DataTemplate(dashItemLoader.LoadDataTemplate);
            dashItemLoader.parentValues = new object[] { DashItemTemplate, ResourceDict, this };
            dashItemLoader.root = this;
            ResourceDict.Add("DashItemTemplate", DashItemTemplate);

            var dashItemSelectedLoader = new DashItemSelectedTemplateLoader();
            DashItemSelectedTemplate = new DataTemplate(dashItemSelectedLoader.LoadDataTemplate);
            dashItemSelectedLoader.parentValues = new object[] { DashItemSelectedTemplate, ResourceDict, this };
            dashItemSelectedLoader.root = this;
            ResourceDict.Add("DashItemSelectedTemplate", DashItemSelectedTemplate);

            var expandableLoader = new DashboardGroupTemplate();
            ExpandableTemplate = new DataTemplate(expandableLoader.LoadDataTemplate);
            expandableLoader.parentValues = new object[] { ExpandableTemplate, ResourceDict, this };
            expandableLoader.root = this;
            ResourceDict.Add("ExpandableTemplate", ExpandableTemplate);

            this.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            this.SetValue(BackgroundColorProperty, Color.DodgerBlue);

            var rootGrid = new Grid();
            rootGrid.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
            rootGrid.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);

            TotalGrid = new Grid();
            TotalGrid.SetValue(Grid.RowSpacingProperty, 0d);
            TotalGrid.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
            TotalGrid.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
            BannerRow = new RowDefinition { Height = new GridLength(0.07, GridUnitType.Star) };
            TotalGrid.RowDefinitions.Add(BannerRow);
            TotalGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });

            // Banner
            MenuBanner = new Grid();
            MenuBanner.SetValue(Grid.RowProperty, 0);
            MenuBanner.SetValue(Grid.PaddingProperty, new Thickness(5, 5, 10, 5));
            MenuBanner.SetValue(BackgroundColorProperty, Color.DodgerBlue);
            LogoColumn = new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) };
            IndicatorColumn = new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) };
            HomeColumn = new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) };
            OptionsColumn = new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) };
            MenuBanner.ColumnDefinitions.Add(LogoColumn);
            MenuBanner.ColumnDefinitions.Add(IndicatorColumn);
            MenuBanner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
            MenuBanner.ColumnDefinitions.Add(HomeColumn);
            MenuBanner.ColumnDefinitions.Add(OptionsColumn);

            E2Logo = new SVGImageButton();
            E2Logo.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
            E2Logo.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            E2Logo.SetValue(Grid.ColumnProperty, 0);
            E2Logo.SetBinding(SVGImageButton.SVGImageNameProperty, new Binding(".", converter: common, converterParameter: "E2LogoReversed"));
            this.E2Logo.SetValue(IxreVo.ViewButtonBase.ButtonBackgroundColorProperty, Color.Transparent);
            this.E2Logo.SetValue(ViewButtonBase.ClickDisabledProperty, true);
            MenuBanner.Children.Add(E2Logo);

            ActivityIndicator = new ActivityIndicator();
            ActivityIndicator.SetValue(ActivityIndicator.IsRunningProperty, false);
            ActivityIndicator.SetValue(ActivityIndicator.IsVisibleProperty, false);
            ActivityIndicator.SetValue(ActivityIndicator.ColorProperty, Color.White);
            ActivityIndicator.SetValue(Grid.ColumnProperty, 1);
            ActivityIndicator.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
            ActivityIndicator.SetValue(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
            MenuBanner.Children.Add(ActivityIndicator);

            var CompanyName = new CustomLabel();
            CompanyName.SetValue(Grid.ColumnProperty, 2);
            CompanyName.SetBinding(Label.TextProperty, new Binding("CurrentCompany"));
            CompanyName.SetValue(Label.TextColorProperty, Color.White);
            CompanyName.SetValue(Label.MaxLinesProperty, 2);
            CompanyName.SetValue(View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand);
            CompanyName.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            CompanyName.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
            CompanyName.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Start);
            CompanyName.SetBinding(Label.FontSizeProperty, new Binding(".", converter: fontSizing, converterParameter: "18,14"));
            CompanyName.FontName = "Gotham-Bold";
            MenuBanner.Children.Add(CompanyName);

            CardControls = new SVGImageButton();
            CardControls.SetValue(Grid.ColumnProperty, 3);
            CardControls.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
            CardControls.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            CardControls.SetBinding(IxreVo.SVGImageButton.SVGImageNameProperty, new Binding(".", converter: common, converterParameter: "Sliders"));
            CardControls.SetValue(IxreVo.ViewButtonBase.ButtonBackgroundColorProperty, Color.Transparent);
            MenuBanner.Children.Add(CardControls);

            Options = new SVGImageButton();
            Options.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            Options.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            Options.SetValue(Grid.ColumnProperty, 4);
            Options.SetBinding(IxreVo.SVGImageButton.SVGImageNameProperty, new Binding(".", converter: common, converterParameter: "Options"));
            Options.SetValue(IxreVo.ViewButtonBase.ButtonBackgroundColorProperty, Color.Transparent);
            Options.Clicked += HandleOptions;
            MenuBanner.Children.Add(Options);
            TotalGrid.Children.Add(MenuBanner);

            // Drawer
            Drawer = new SfNavigationDrawer();
            Drawer.SetValue(Grid.RowProperty, 1);
            Drawer.SetValue(View.MarginProperty, new Thickness(0, 0, -1, 0));
            // Setting the Transition
            Drawer.SetValue(SfNavigationDrawer.TransitionProperty, Transition.SlideOnTop);
            // Given Custom height for DrawerHeader
            Drawer.SetValue(Syncfusion.SfNavigationDrawer.XForms.SfNavigationDrawer.DrawerHeaderHeightProperty, 60f);
            // Given Custom height for DrawerFooter
            Drawer.SetValue(Syncfusion.SfNavigationDrawer.XForms.SfNavigationDrawer.DrawerFooterHeightProperty, 0f);

            var drawerContent = new Grid();
            drawerContent.SetValue(BackgroundColorProperty, Color.White);
            drawerContent.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            drawerContent.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
            drawerContent.SetValue(Grid.RowSpacingProperty, 0.0d);

            var pageGrid = new Grid();
            pageGrid.SetValue(BackgroundColorProperty, Color.White);
            pageGrid.SetValue(Grid.ColumnSpacingProperty, 0d);
            pageGrid.SetValue(Grid.RowSpacingProperty, 0d);
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });
            ControlRow = new RowDefinition { Height = new GridLength(60.0, GridUnitType.Absolute) };
            pageGrid.RowDefinitions.Add(ControlRow);
            pageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
            ControlColumn = new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) };
            pageGrid.ColumnDefinitions.Add(ControlColumn);

            // Title
            TitleGrid = new Grid();
            TitleGrid.SetValue(BackgroundColorProperty, Color.WhiteSmoke);
            TitleGrid.SetValue(Grid.RowSpacingProperty, 0.0d);

            var titleRow = new Grid();
            titleRow.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
            titleRow.SetValue(Grid.PaddingProperty, new Thickness(10));
            titleRow.SetValue(Grid.ColumnSpacingProperty, 20d);
            titleRow.SetValue(Xamarin.Forms.Layout.IsClippedToBoundsProperty, true);
            titleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(54.5, GridUnitType.Absolute) });
            titleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });

            DashTab = new SVGImageButton();
            DashTab.SetValue(IxreVo.ViewButtonBase.ButtonBackgroundColorProperty, dodgerBlue);
            DashTab.SetValue(Grid.ColumnProperty, 0);
            DashTab.Clicked += ToggleDrawer;
            DashTab.SetValue(View.HeightRequestProperty, 40d);
            DashTab.SetValue(View.WidthRequestProperty, 68.5);
            DashTab.SetValue(View.MarginProperty, new Thickness(-14, 0, 0, 0));
            DashTab.SetBinding(IxreVo.SVGImageButton.SVGImageNameProperty, new Binding(".", converter: common, converterParameter: "DashTab"));
            titleRow.Children.Add(DashTab);

            LabelStack = new StackLayout();
            LabelStack.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
            LabelStack.SetValue(Grid.ColumnProperty, 1);

            HeaderLabel = new Label();
            HeaderLabel.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
            HeaderLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            HeaderLabel.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
            HeaderLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
            HeaderLabel.FontSize = 24;
            HeaderLabel.SetValue(Label.TextColorProperty, titleBlue);
            HeaderLabel.SetValue(View.MarginProperty, new Thickness(0, -2, 0, 0));
            LabelStack.Children.Add(HeaderLabel);

            AsOfDate = new Label();
            AsOfDate.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            AsOfDate.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
            AsOfDate.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
            AsOfDate.FontSize = 24;
            AsOfDate.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
            AsOfDate.SetValue(Label.TextColorProperty, titleBlue);
            AsOfDate.SetValue(View.MarginProperty, new Thickness(0, -2, 0, 0));
            LabelStack.Children.Add(AsOfDate);

            titleRow.Children.Add(LabelStack);
            TitleGrid.Children.Add(titleRow);

            var titleDivider = new BoxView();
            titleDivider.SetValue(View.VerticalOptionsProperty, LayoutOptions.End);
            titleDivider.SetValue(HeightRequestProperty, 1.0d);
            titleDivider.SetValue(BoxView.ColorProperty, Color.Gray);
            TitleGrid.Children.Add(titleDivider);

            pageGrid.Children.Add(TitleGrid);

            // Controls
            ControlGrid = new Grid();
            ControlBorder = new BoxView();
            ControlBorder.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
            ControlBorder.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            ControlBorder.SetValue(BoxView.ColorProperty, Color.Gray);
            ControlGrid.Children.Add(ControlBorder);

            var controlContent = new Grid();
            controlContent.SetValue(View.MarginProperty, new Thickness(1));
            controlContent.SetValue(Grid.PaddingProperty, new Thickness(10));
            controlContent.SetValue(Grid.ColumnSpacingProperty, 10d);
            controlContent.SetValue(Grid.RowSpacingProperty, 10d);
            controlContent.SetValue(BackgroundColorProperty, Color.WhiteSmoke);

            TextButtons = new StackLayout();
            TextButtons.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
            TextButtons.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);

            void AddTextButton(SVGImageButton button, EventHandler clicked, string image)
            {
                button.Clicked += clicked;
                button.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
                button.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                button.SetBinding(SVGImageButton.SVGImageNameProperty, new Binding(".", converter: lang, converterParameter: image));
                button.SetValue(ViewButtonBase.ButtonBackgroundColorProperty, dodgerBlue);
                button.SetValue(HeightRequestProperty, 40d);
                button.SetValue(WidthRequestProperty, 114d);
                TextButtons.Children.Add(button);
            }

            ShowSplitLandscape = new SVGImageButton();
            AddTextButton(ShowSplitLandscape, Split_Clicked, "ShowSplit_Landscape");
            ShowDataLandscape = new SVGImageButton();
            AddTextButton(ShowDataLandscape, ShowData_Clicked, "ShowData_Landscape");
            ShowPanelLandscape = new SVGImageButton();
            AddTextButton(ShowPanelLandscape, ShowPanel_Clicked, "ShowPanel_Landscape");
            RefreshPanelLandscape = new SVGImageButton();
            AddTextButton(RefreshPanelLandscape, RefreshPanel_Clicked, "RefreshWithIcon_Landscape");
            controlContent.Children.Add(TextButtons);

            CircleButtons = new StackLayout();
            CircleButtons.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
            CircleButtons.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);

            void AddCircleButton(Frame frame, SVGImageButton button, EventHandler clicked, string image)
            {
                frame.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                frame.SetValue(HeightRequestProperty, 60.0d);
                frame.SetValue(WidthRequestProperty, 60.0d);
                frame.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
                frame.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0));
                frame.SetValue(Frame.CornerRadiusProperty, 30f);
                frame.SetValue(Frame.HasShadowProperty, false);
                frame.SetValue(Xamarin.Forms.Layout.IsClippedToBoundsProperty, true);
                frame.SetValue(BackgroundColorProperty, Color.DodgerBlue);
                button.Clicked += clicked;
                button.SetValue(ViewButtonBase.ButtonBackgroundColorProperty, Color.Transparent);
                button.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
                button.SetValue(OpacityProperty, 0.95);
                button.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                button.SetBinding(SVGImageButton.SVGImageNameProperty, new Binding(".", converter: common, converterParameter: image));
                var holder = new Grid();
                holder.Children.Add(button);
                frame.Content = holder;
                CircleButtons.Children.Add(frame);
            }

            ShowSplit = new Frame();
            AddCircleButton(ShowSplit, new SVGImageButton(), Split_Clicked, "SplitView");
            ShowData = new Frame();
            AddCircleButton(ShowData, new SVGImageButton(), ShowData_Clicked, "Table");
            ShowPanel = new Frame();
            AddCircleButton(ShowPanel, new SVGImageButton(), ShowPanel_Clicked, "BarChart");
            RefreshPanel = new SVGImageButton();
            AddCircleButton(new Frame(), RefreshPanel, RefreshPanel_Clicked, "Refresh");

            controlContent.Children.Add(CircleButtons);
            ControlGrid.Children.Add(controlContent);
            pageGrid.Children.Add(ControlGrid);

            // Content
            ContentContainerGrid = new Grid();
            ContentContainerGrid.SetValue(Grid.RowProperty, 0);

            var contentShade = new BoxView();
            contentShade.SetValue(BoxView.ColorProperty, new Color(0, 0, 0, 0.6666666865348816d));
            contentShade.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
            contentShade.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            ContentContainerGrid.Children.Add(contentShade);

            ContentGrid = new Grid();
            ContentGrid.SetValue(Grid.RowSpacingProperty, 1.5);
            ContentGrid.SetValue(Grid.ColumnSpacingProperty, 1.5);
            WebViewRow = new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) };
            ContentGrid.RowDefinitions.Add(WebViewRow);
            WebViewColumn = new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) };
            ContentGrid.ColumnDefinitions.Add(WebViewColumn);

            var webviewHolder = new Grid();
            webviewHolder.SetValue(Xamarin.Forms.Layout.IsClippedToBoundsProperty, true);
            webview = new WebView();
            webview.SetValue(HeightRequestProperty, 1000.0d);
            webview.SetValue(WidthRequestProperty, 1000.0d);
            webview.SetValue(View.MarginProperty, new Thickness(0, -3));
            webviewHolder.Children.Add(webview);
            ContentGrid.Children.Add(webviewHolder);

            ListViewGrid = new Grid();

            NoResults = new Frame();
            NoResults.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
            NoResults.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            NoResults.SetValue(BackgroundColorProperty, paleGrey);
            NoResults.SetValue(Frame.OutlineColorProperty, paleGrey);
            NoResults.SetValue(Frame.CornerRadiusProperty, 0f);
            NoResults.SetValue(Frame.HasShadowProperty, false);
            NoResults.SetValue(IsVisibleProperty, false);

            var noResultsLabel = new Label();
            noResultsLabel.Text = (string)new TranslateExtension { Text = "NoDataRefresh" }.ProvideValue(null);
            noResultsLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            noResultsLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
            noResultsLabel.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Large, typeof(Label)));
            noResultsLabel.SetValue(Label.TextColorProperty, Color.Gray);
            NoResults.Content = noResultsLabel;

            ListViewGrid.Children.Add(NoResults);
            ContentGrid.Children.Add(ListViewGrid);
            ContentContainerGrid.Children.Add(ContentGrid);
            pageGrid.Children.Add(ContentContainerGrid);
            drawerContent.Children.Add(pageGrid);
            Drawer.SetValue(SfNavigationDrawer.ContentViewProperty, drawerContent);

            // Drawer header
            var drawerHeader = new Grid();
            drawerHeader.SetValue(BackgroundColorProperty, Color.DimGray);
            drawerHeader.SetValue(Grid.ColumnSpacingProperty, 0d);
            drawerHeader.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
            drawerHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
            drawerHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
            drawerHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });

            var dashboardIcon = new SVG();
            dashboardIcon.SetValue(Grid.ColumnProperty, 0);
            dashboardIcon.SetValue(BackgroundColorProperty, Color.Transparent);
            dashboardIcon.SetValue(View.HeightRequestProperty, 40d);
            dashboardIcon.SetValue(View.WidthRequestProperty, 40d);
            dashboardIcon.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            dashboardIcon.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            dashboardIcon.SetBinding(IxreVo.SVG.SVGImageNameProperty, new Binding(".", converter: common, converterParameter: "Dashboard"));
            drawerHeader.Children.Add(dashboardIcon);

            var DashboardLabel = new Label();
            DashboardLabel.SetValue(Grid.ColumnProperty, 1);
            DashboardLabel.Text = (string)new TranslateExtension { Text = "Dashboards" }.ProvideValue(null);
            DashboardLabel.SetValue(Label.TextColorProperty, Color.WhiteSmoke);
            DashboardLabel.SetValue(Label.FontSizeProperty, 26d);
            DashboardLabel.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
            DashboardLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
            DashboardLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            DashboardLabel.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.End);
            drawerHeader.Children.Add(DashboardLabel);

            var closeDrawer = new SVGImageButton();
            closeDrawer.SetValue(Grid.ColumnProperty, 2);
            closeDrawer.Clicked += ToggleDrawer;
            closeDrawer.SetValue(View.HeightRequestProperty, 40d);
            closeDrawer.SetValue(View.WidthRequestProperty, 40d);
            closeDrawer.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            closeDrawer.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            closeDrawer.SetBinding(IxreVo.SVGImageButton.SVGImageNameProperty, new Binding(".", converter: common, converterParameter: "WhiteXThin"));
            closeDrawer.SetValue(IxreVo.ViewButtonBase.ButtonBackgroundColorProperty, Color.Transparent);
            drawerHeader.Children.Add(closeDrawer);

            Drawer.SetValue(SfNavigationDrawer.DrawerHeaderViewProperty, drawerHeader);

            // Drawer content
            var drawerList = new Grid();
            drawerList.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            drawerList.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0d, GridUnitType.Star) });
            drawerList.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40.0d, GridUnitType.Absolute) });

            BStack = new BindableStackLayout();
            BStack.SetValue(StackLayout.SpacingProperty, 1.0d);
            var BStackScroller = new ScrollView();
            BStackScroller.Content = BStack;
            drawerList.Children.Add(BStackScroller);

            var drawerButtons = new Grid();
            drawerButtons.SetValue(Grid.RowProperty, 2);
            drawerButtons.SetValue(HeightRequestProperty, 40.0d);
            drawerButtons.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            drawerButtons.SetValue(Grid.ColumnSpacingProperty, 1.0d);

            var collapseButton = new SVGImageButton();
            collapseButton.SetValue(Grid.ColumnProperty, 0);
            collapseButton.Clicked += CollapseDashboards;
            collapseButton.SetValue(View.HeightRequestProperty, 40.0d);
            collapseButton.SetValue(View.WidthRequestProperty, 1000.0d);
            collapseButton.SetValue(IxreVo.ViewButtonBase.SquareCornersProperty, true);
            collapseButton.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            collapseButton.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            collapseButton.SetBinding(IxreVo.SVGImageButton.SVGImageNameProperty, new Binding(".", converter: common, converterParameter: "Compress"));
            collapseButton.SetValue(IxreVo.ViewButtonBase.ButtonBackgroundColorProperty, Color.DimGray);
            drawerButtons.Children.Add(collapseButton);

            var expandButton = new SVGImageButton();
            expandButton.SetValue(Grid.ColumnProperty, 1);
            expandButton.Clicked += ExpandDashboards;
            expandButton.SetValue(IxreVo.ViewButtonBase.SquareCornersProperty, true);
            expandButton.SetValue(View.HeightRequestProperty, 40.0d);
            expandButton.SetValue(View.WidthRequestProperty, 1000.0d);
            expandButton.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            expandButton.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            expandButton.SetBinding(IxreVo.SVGImageButton.SVGImageNameProperty, new Binding(".", converter: common, converterParameter: "Expand"));
            expandButton.SetValue(IxreVo.ViewButtonBase.ButtonBackgroundColorProperty, Color.DimGray);
            drawerButtons.Children.Add(expandButton);

            drawerList.Children.Add(drawerButtons);
            Drawer.SetValue(SfNavigationDrawer.DrawerContentViewProperty, drawerList);
            TotalGrid.Children.Add(Drawer);

            //Screen Dimmer
            ScreenDimmer = new BoxView();
            ScreenDimmer.SetValue(Grid.RowProperty, 1);
            ScreenDimmer.SetValue(BackgroundColorProperty, Color.Black);
            ScreenDimmer.SetValue(OpacityProperty, 0.2);
            ScreenDimmer.SetValue(IsVisibleProperty, false);
            TotalGrid.Children.Add(ScreenDimmer);

            rootGrid.Children.Add(TotalGrid);
            Content = rootGrid;
        }
    }
}
