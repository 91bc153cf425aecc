/*
 * Shows a dashboard panel either as a chart in a web view or as a grid of data cards, or both
 * split side by side or stacked. Layout follows orientation: portrait is detected as Height >
 * Width, and each resize re-runs the control, split and card-size layout. Split state (isSplit,
 * hasChart) and per-panel settings in dashSettings, keyed by _APIDashPanelKey and
 * _orientationDeviceSplitKey, are shared by the getters and setters here. The keys are refreshed
 * only in the CardLayoutObj getter, so LoadSplitRatio and the setter use whatever keys that getter
 * last computed. The chart page is queried through CallJavascript, which polls until the page
 * answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Syncfusion.XForms.TabView;
using System.Threading.Tasks;
using Syncfusion.ListView.XForms;
using System.Dynamic;
using System.Reflection;
using System.IO;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using SkiaSharp;
using Syncfusion.SfPdfViewer.XForms;
using IxreVo;

namespace Dashboards
{
    public partial class DashboardPage : ContentPage
    {
		/// <summary>
		/// Rewrites reportData in place, so the returned object is the same list. For each row and
		/// column whose DecimalType maps to a non-null converter in formattingDict, the value under
		/// DisplayBindingField is replaced by the converted string. The culture comes from the
		/// currentLanguage app property, and columns without a converter keep their raw values.
		/// </summary>
		object PerformStringCoversions (List<CustomDict> reportData, List<object> columns)
		{
            foreach (CustomDict row in reportData)
            {
				foreach (dynamic column in columns)
				{
					string decimalType = column.DecimalType;
					if (formattingDict.ContainsKey(decimalType) && formattingDict[decimalType] != null)
                    {
						string FieldKey = column.DisplayBindingField;
						row[FieldKey] = formattingDict[decimalType].Convert(
							row[FieldKey], typeof(object), null,
							new System.Globalization.CultureInfo(Application.Current.Properties["currentLanguage"] as string)
						).ToString();
					}
				}
			}

			return reportData;
		}

		/// <summary>
		/// Builds one card per item, with one horizontal line per PanelColumn. appdata.PanelColumns
		/// is read inside the lambda, so each newly created card reflects the current column list.
		/// </summary>
		DataTemplate BuildTemplate()
        {
			return new DataTemplate(() =>
			{
				// Create views with bindings for displaying each property.
				var cardFrame = new Frame { Padding = 10, CornerRadius = 10, IsClippedToBounds = true, HasShadow = false };
				// Path "." hands the whole item to the backAlt converter, which picks the card
				// colour.
				cardFrame.SetBinding(Frame.BackgroundColorProperty, new Binding(".", BindingMode.TwoWay, backAlt, null));
				var stacklayout = new StackLayout { VerticalOptions = LayoutOptions.Center, Padding = 10 };
				stacklayout.SetBinding(StackLayout.SpacingProperty, "Spacing", BindingMode.TwoWay);
				foreach (PanelColumn pc in appdata.PanelColumns)
				{
					var textFieldStack = new StackLayout { 
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.Center
					};
					var firstLabel = new CustomLabel {
						Text = pc.FieldName + ":", 
						TextColor = lightColor, 
						MaxLines = 1, 
						HorizontalOptions = LayoutOptions.Start,
						FontName = "Gotham-Bold"
					};
					var secondLabel = new CustomLabel {
						TextColor = darkColor,
						MaxLines = 1,
						HorizontalOptions = LayoutOptions.Start,
                        FontName = "Gotham-Medium"
					};
					firstLabel.SetBinding(Label.FontSizeProperty, "FontSize", BindingMode.TwoWay);
					secondLabel.SetBinding(Label.FontSizeProperty, "FontSize", BindingMode.TwoWay);
					// Indexer path: the item must expose a string-keyed indexer, for example the
					// rows built from CustomDict, holding BindingPropertyName.
					secondLabel.SetBinding(Label.TextProperty, "[" + pc.BindingPropertyName + "]", BindingMode.TwoWay);

					// When ShowFirstLabel is false, only the value is shown, with no field-name
					// caption.
					if (pc.ShowFirstLabel)
                    {
						textFieldStack.Children.Add(firstLabel);
					}
					textFieldStack.Children.Add(secondLabel);
					stacklayout.Children.Add(textFieldStack);
				}
				cardFrame.Content = stacklayout;
				return cardFrame;
			});
		}

		/// <summary>
		/// Evaluates QueryDashboard(n) in the page, where n is the enum's integer value. A null
		/// reply means the page is not ready yet, so the call waits delayMS and recurses.
		/// JSFunction.None returns error "false" without touching the web view.
		/// </summary>
		async Task<JSResult> CallJavascript(JSFunction func, int delayMS = 150, int giveUpAfter = 0)
        {
			// Zero marks the first call. The deadline is fixed once, 30000 ms from now, and passed
			// down unchanged. With 150 ms delays that allows roughly 200 retries before giving up.
			if (giveUpAfter == 0)
            {
				giveUpAfter = Environment.TickCount + 30000;
			}
			if (func != JSFunction.None)
            {
				JSResult functionResult = new JSResult();
				string jsFuncInt = ((int)func).ToString();
				string response = await webview.EvaluateJavaScriptAsync("QueryDashboard(" + jsFuncInt + ")");
				if (response == null)
                {
					await Task.Delay(delayMS);
					if (Environment.TickCount > giveUpAfter)
                    {
						await rootPage.HandleError("Unable to interact with dashboard page.");
						functionResult.error = "true";
					}
					else
                    {
						functionResult = await CallJavascript(func, delayMS, giveUpAfter);
					}
				}
				else
                {
					functionResult = JsonConvert.DeserializeObject<JSResult>(response);
				}
				// Runs at every recursion level, so currentJSFunction is cleared whether the call
				// succeeded or timed out.
				currentJSFunction = JSFunction.None;
				return functionResult;
			}
			else
            {
				return new JSResult { error = "false" };
			}
		}

		/// <summary>
		/// Picks a random chart name and loads its embedded HTML into the web view. If no resource
		/// has that name, the web view gets an empty HtmlWebViewSource.
		/// </summary>
		void GetRandomChart()
        {
			List<string> filelist = new List<string> { 
				"Column",
				"Pie",
                "Bar",
                "3DColumn",
                "Duration",
                "PieBullets",
                "Sunburst",
                "Funnel",
                "Cylinder",
                "Dumbell",
                "ForceDirected",
                "StackedRadar",
                "MapLines",
                "3DPie",
                "TimeArea",
                "StepLines",
                "LiveData",
                "DivergentBars",
                "StepCount",
                "Gantt"
            };
			// After the first appearance, the current chart is dropped from the candidates, so two
			// consecutive picks always differ.
			if (!firstAppearance)
			{
				filelist.Remove(currentChart);
			}
			Random random = new Random();
			int index = random.Next(filelist.Count);
			currentChart = filelist[index];

			HtmlWebViewSource htmlWebViewSource = new HtmlWebViewSource();
			Assembly assembly = typeof(DashboardPage).GetTypeInfo().Assembly;
			// The chart name is appended as is, with no file extension.
			using (Stream stream = assembly.GetManifestResourceStream("Dashboards.Assets.CHARTS." + currentChart))
			{
                if (stream != null)
				{
					string html = "";
					using (StreamReader reader = new StreamReader(stream))
					{
						html = reader.ReadToEnd();
						htmlWebViewSource.Html = html;
					}
				}
			}
			webview.Source = htmlWebViewSource;
		}
		/// <summary>
		/// The getter returns a fresh default (1 column on phone, 2 otherwise) when nothing is
		/// stored. That default is not saved, so changes to it are lost unless it is assigned back
		/// through the setter.
		/// </summary>
		public CardLayoutData CardLayoutObj
		{

			get
			{
				// Both keys must be refreshed before the lookup, because they depend on panel,
				// orientation and device.
				UpdateTopLevelKey();

				UpdateInnerKey();
                if (dashSettings.ContainsKey(_APIDashPanelKey))
                {
                    if (dashSettings[_APIDashPanelKey].CardControlsDict.ContainsKey(_orientationDeviceSplitKey))
                    {
						return dashSettings[_APIDashPanelKey].CardControlsDict[_orientationDeviceSplitKey];
                    }
                    else
                    {
						return new CardLayoutData() { numColumns = isPhone ? 1 : 2 };
					}
                }
                else 
				{
					return new CardLayoutData() { numColumns = isPhone ? 1 : 2 };

				}

			}

			set
			{
				// none of these should be null, but just in case...
				CheckNullOuterSettings();

				// Uses the keys from the last getter call, since the setter does not refresh them.
				dashSettings[_APIDashPanelKey].CardControlsDict[_orientationDeviceSplitKey] = value;

			}
		}

        /// <summary>
        /// Creates the outer settings entry for the current panel key if it is missing, so indexer
        /// writes into its dictionaries can follow.
        /// </summary>
        public void CheckNullOuterSettings()
        {
            if (!dashSettings.ContainsKey(_APIDashPanelKey))
            {
				dashSettings[_APIDashPanelKey] = new DashboardSettings2();
            }
        }

		/// <summary>
		/// Replaces the list with an empty one that has no items or template. The handler is
		/// detached first so the discarded view can no longer close the drawer.
		/// </summary>
		void RenewListView()
        {
			if (ListViewGrid.Children.Contains(listView))
			{
				listView.ItemAppearing -= ListView_ItemAppearing;
				ListViewGrid.Children.Remove(listView);
			}
			listView = null;
			listView = new SfListView
			{
				ItemSpacing = new Thickness(5),
				AutoFitMode = AutoFitMode.Height,
				SelectionMode = SelectionMode.Multiple,
				BackgroundColor = Color.White
			};
			appdata.ListView = listView;
			// SpanCount sets how many cards sit side by side.
			listView.LayoutManager = new GridLayout { SpanCount = appdata.CardColumns };
			listView.ItemAppearing += ListView_ItemAppearing;
			// Index 0 places the list beneath the grid's other children, such as the no-results
			// overlay.
			ListViewGrid.Children.Insert(0, listView);
		}
		/// <summary>
		/// Rebuilds the list with the current CardColumns and a fresh template while keeping its
		/// data.
		/// </summary>
		public void RenewListViewWithData()
        {
			if (ListViewGrid.Children.Contains(listView))
			{
				listView.ItemAppearing -= ListView_ItemAppearing;
				ListViewGrid.Children.Remove(listView);
			}
			listView = new SfListView
			{
				ItemSpacing = new Thickness(5),
				AutoFitMode = AutoFitMode.Height,
				SelectionMode = SelectionMode.Multiple,
				BackgroundColor = Color.White,
				ItemsSource = listView.ItemsSource,
				ItemTemplate = BuildTemplate()
			};
			appdata.ListView = listView;
			listView.LayoutManager = new GridLayout { SpanCount = appdata.CardColumns };
			listView.ItemAppearing += ListView_ItemAppearing;
			ListViewGrid.Children.Insert(0, listView);
		}

		/// <summary>
		/// Fires for every item that appears, but only the first call has a visible effect. The
		/// busy indicator is hidden and the drawer closed only while the list is shown (Opacity 1)
		/// and no chart shares the screen.
		/// </summary>
		private void ListView_ItemAppearing(object sender, ItemAppearingEventArgs e)
		{
            if (ListViewGrid.Opacity == 1)
            {
                if (!isSplit || !hasChart)
                {
					ShowHideBusy(false);

					Drawer.IsOpen = false;
                }
            }
		}

        private async void ShowData_Clicked(object sender, EventArgs e)
        {
			await ShowData_Clicked_Async(sender, e);
        }

        /// <summary>
        /// The list is shown by opacity and input transparency, not IsVisible.
        /// ListView_ItemAppearing tests Opacity to tell whether the list is on screen.
        /// </summary>
        async Task ShowData_Clicked_Async(object sender, EventArgs e)
        {
			bool hasAccess = await CheckDashboardAccess();
			if (hasAccess)
			{
				webview.IsVisible = false;
				ListViewGrid.Opacity = 1;
				ListViewGrid.InputTransparent = false;
				// Card controls are hidden when the no-results message is showing.
				CardControls.IsVisible = !NoResults.IsVisible;

				ShowPanelLandscape.IsVisible = ShowPanel.IsVisible = hasChart;
				ShowDataLandscape.IsVisible = ShowData.IsVisible = false;
				fromHandleData = true;

				UnSplit();
			}
			else
            {
				await ShowAccessDeniedDialog();
			}

		}

        /// <summary>
        /// Mirror of ShowData: the chart fills the content area and the list stays laid out but
        /// invisible and untouchable.
        /// </summary>
        private void ShowPanel_Clicked(object sender, EventArgs e)
        {
			webview.IsVisible = true;
			ListViewGrid.Opacity = 0;
			ListViewGrid.InputTransparent = true;
			CardControls.IsVisible = false;

			ShowPanelLandscape.IsVisible = ShowPanel.IsVisible = false;
			ShowDataLandscape.IsVisible = ShowData.IsVisible = true;
			UnSplit();
		}

		/// <summary>
		/// Collapses the content grid back to one cell: any second row or column is removed and the
		/// list is placed over the web view at 0,0.
		/// </summary>
		void UnSplit()
		{
			isSplit = false;
			WebViewRow.Height = GridLength.Star;
			WebViewColumn.Width = GridLength.Star;

			if (ContentGrid.RowDefinitions.Count > 1)
			{
				ContentGrid.RowDefinitions.RemoveAt(1);
			}
			if (ContentGrid.ColumnDefinitions.Count > 1)
			{
				ContentGrid.ColumnDefinitions.RemoveAt(1);
			}

			Grid.SetRow(ListViewGrid, 0);
			Grid.SetColumn(ListViewGrid, 0);

			ShowSplitLandscape.IsVisible = ShowSplit.IsVisible = hasChart;
		}



        /// <summary>
        /// Runs on every ContentGrid resize and when split is chosen. In portrait the list goes
        /// below the chart in row 1; in landscape it goes beside the chart in column 1. The other
        /// axis's extra definition is removed so only one split direction stays active.
        /// </summary>
        private void HandleSplitLogic()
        {
			if (isSplit)
            {
                if (Height > Width)   // portrait
				{
					// verticle split
					if (ContentGrid.ColumnDefinitions.Count > 1)
					{
						ContentGrid.ColumnDefinitions.RemoveAt(1);
					}
					WebViewColumn.Width = GridLength.Star;
					
					Grid.SetRow(ListViewGrid, 1);
					Grid.SetColumn(ListViewGrid, 0);
				}

				else                // landscape
				{
					// horizontal split
					if (ContentGrid.RowDefinitions.Count > 1)
					{
						ContentGrid.RowDefinitions.RemoveAt(1);
					}
					WebViewRow.Height = GridLength.Star;

					Grid.SetRow(ListViewGrid, 0);
					Grid.SetColumn(ListViewGrid, 1);
				}
				// Card settings and ratio are reloaded because the orientation key may have
				// changed.
				LoadSavedCardSettings(false);
				LoadSplitRatio();

				webview.IsVisible = true;
				ListViewGrid.Opacity = 1;
				ListViewGrid.InputTransparent = false;
				CardControls.IsVisible = !NoResults.IsVisible;

				ShowSplitLandscape.IsVisible = ShowSplit.IsVisible = false;
				ShowDataLandscape.IsVisible = ShowData.IsVisible = true;
				ShowPanelLandscape.IsVisible = ShowPanel.IsVisible = hasChart;
			}
			else
            {
				UnSplit();
            }

		}

		/// <summary>
		/// Icon columns are squares of the banner's inner height. For example, a height of 60 with
		/// 5 padding top and bottom gives 50-wide icons and a logo column of about 140.45.
		/// </summary>
		void MenuBannerSizing(object sender, EventArgs args)
        {
			HomeColumn.Width = IndicatorColumn.Width = OptionsColumn.Width = (MenuBanner.Height - MenuBanner.Padding.VerticalThickness);
			LogoColumn.Width = (MenuBanner.Height - MenuBanner.Padding.VerticalThickness) * 2.809090909090909; // MAGIC NUMBER -- Ratio of logo size to icon size
		}

		/// <summary>
		/// The banner row takes 0.07 of the star height in portrait and 0.12 in landscape.
		/// </summary>
		void Sizing (object sender, EventArgs args)
        {
			BannerRow.Height = Height > Width ? new GridLength(0.07, GridUnitType.Star) : new GridLength(0.12, GridUnitType.Star);

			HandleControlsLayout();
			LoadSavedCardSettings(false);
			LoadSplitRatio();
		}

		/// <summary>
		/// In portrait, title, content and controls are stacked in three rows spanning both
		/// columns, with text buttons. In landscape the controls move to an 80-wide column 1 beside
		/// the content, spanning rows 1 and 2, with circle buttons.
		/// </summary>
		void HandleControlsLayout()
		{
			if (Height > Width)
			{
				Grid.SetRow(TitleGrid, 0);
				Grid.SetRow(ContentContainerGrid, 1);
				Grid.SetRow(ControlGrid, 2);

				Grid.SetRowSpan(TitleGrid, 1);
				Grid.SetRowSpan(ContentContainerGrid, 1);
				Grid.SetRowSpan(ControlGrid, 1);

				Grid.SetColumn(TitleGrid, 0);
				Grid.SetColumn(ContentContainerGrid, 0);
				Grid.SetColumn(ControlGrid, 0);

				Grid.SetColumnSpan(TitleGrid, 2);
				Grid.SetColumnSpan(ContentContainerGrid, 2);
				Grid.SetColumnSpan(ControlGrid, 2);

				ControlBorder.Margin = new Thickness(0, 0);

				ControlRow.Height = 60;

				TextButtons.IsVisible = true;
				CircleButtons.IsVisible = false;
			}
			else
            {
				Grid.SetRow(TitleGrid, 0);
				Grid.SetRow(ContentContainerGrid, 1);
				Grid.SetRow(ControlGrid, 1);

				Grid.SetRowSpan(TitleGrid, 1);
				Grid.SetRowSpan(ContentContainerGrid, 2);
				Grid.SetRowSpan(ControlGrid, 2);

				Grid.SetColumn(TitleGrid, 0);
				Grid.SetColumn(ContentContainerGrid, 0);
				Grid.SetColumn(ControlGrid, 1);

				Grid.SetColumnSpan(TitleGrid, 2);
				Grid.SetColumnSpan(ContentContainerGrid, 1);
				Grid.SetColumnSpan(ControlGrid, 1);

				ControlBorder.Margin = new Thickness(0, 1);
				ControlColumn.Width = 80;

				TextButtons.IsVisible = false;
				CircleButtons.IsVisible = true;
			}
		}

		private void ContentGrid_SizeChanged(object sender, EventArgs e)
		{
			HandleSplitLogic();
		}

		void ExpandDashboards(object sender, EventArgs e)
        {
			foreach (DashBinding dashDefinition in dashList)
			{
				dashDefinition.IsExpanded = true;
			}

		}

		void CollapseDashboards(object sender, EventArgs e)
		{
			foreach (DashBinding dashDefinition in dashList)
			{
				dashDefinition.IsExpanded = false;
			}

		}

		void ToggleDrawer (object sender, EventArgs e)
        {
			Drawer.IsOpen = !Drawer.IsOpen;
		}

        private async void Split_Clicked(object sender, EventArgs e)
        {
			await Split_Clicked_Async(sender, e);
		}

		async Task Split_Clicked_Async (object sender, EventArgs e)
        {
			bool hasAccess = await CheckDashboardAccess();
			if (hasAccess)
			{
				isSplit = true;
				HandleSplitLogic();
			}
			else
			{
				await ShowAccessDeniedDialog();
			}
		}

		/// <summary>
		/// Does nothing unless split. In portrait pSize is 0 and the ratio applies to the full
		/// content height: 600 high at .5 gives a 300 chart row, or 78 for a headline at .13. In
		/// landscape it applies to the width: 1000 wide at .5 gives a 500 chart column.
		/// </summary>
		public void LoadSplitRatio()
		{
			if (isSplit)
			{
				float pSize = (float)(Height > Width ? 0 : ContentGrid.Width);
				double defaultRatio = isHeadline && Height > Width ? .13 : .5;
                if (dashSettings.ContainsKey(_APIDashPanelKey))
                {
                    if (dashSettings[_APIDashPanelKey].SplitRatiosDict.ContainsKey(_orientationDeviceSplitKey))
                    {
						SetSplitSize(pSize, dashSettings[_APIDashPanelKey].SplitRatiosDict[_orientationDeviceSplitKey].GetSetValue);
					}
                    else
                    {
						SetSplitSize(pSize, defaultRatio);
                    }
                }
                else
                {
					SetSplitSize(pSize, defaultRatio);

				}

                }
		}

		/// <summary>
		/// Sets the chart row height in portrait or the chart column width in landscape. Any
		/// exception is swallowed, so a call made mid-layout simply leaves the size unchanged.
		/// </summary>
		public void SetSplitSize(float size, double ratio = 1)
		{
            try  // occasionally wont' be ready as part of layout
            {
				if (Height > Width)
				{
					WebViewRow.Height = (ContentGrid.Height - size) * ratio;
				}
				else
				{
					WebViewColumn.Width = size * ratio;
				}
			}
			catch
            { }
		}

		public Rectangle GetContentGridBounds()
		{
			return ContentGrid.Bounds;
		}

		/// <summary>
		/// Sum of the banner and title heights.
		/// </summary>
		public double GetSliderUpperBound()
        {
			return MenuBanner.Height + TitleGrid.Height;
		}

		/// <summary>
		/// Chart share of the content grid, the reverse of SetSplitSize. For example, a 300 web
		/// view in a 600 grid gives 0.5. A zero-sized grid gives infinity or NaN rather than
		/// throwing.
		/// </summary>
		public double GetCurrentRatio()
		{
			if (Height > Width)  // portrait
			{
				return webview.Height / ContentGrid.Height;
			}
			else  // landscape
			{
				return webview.Width / ContentGrid.Width;
			}
		}

    }
}
