/*
 * Turns a successful server response into the page's display: it parses the panel JSON, reads only
 * the first panel's rows, columns, display type and last report date, picks a view, loads the
 * chart HTML into the web view when there is a chart, then fills the list view with converted
 * rows. The fromHandleData flag stays true while the awaited view handlers run and is cleared on
 * both exits. A failed response is rethrown as an exception with the server's message.
 */
using IxreVo;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dashboards
{
	public partial class DashboardPage : ContentPage
	{
		async Task HandleData(ServerResponse<string> sr, JSFunction func)
		{
			currentJSFunction = func;
			if (sr.IsSuccess)
			{
				fromHandleData = true;
				string res = (string)sr.CustomData["PanelData"];
				var converter = new ExpandoObjectConverter();

				// ExpandoObjectConverter turns JSON objects into ExpandoObjects and arrays into
				// List<object>, which is why the List casts below work.
				dynamic returnJSON = JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(res, converter);

				var panelData = (List<dynamic>)returnJSON.Panels;
				dynamic reportData = panelData[0].Report.GridData;
				dynamic asOfDate = panelData[0].Report.LastReportDate;
				columnsFromShop = (List<object>)panelData[0].Report.GridColumns;
				// Every display type except "Table" counts as a chart, so "Headline" sets both
				// flags.
				hasChart = (string)panelData[0].DisplayType != "Table";
				isHeadline = (string)panelData[0].DisplayType == "Headline";
				// No rows means the no-results view is shown and the method returns before any
				// chart or list is loaded.
				if (((List<object>)reportData).Count == 0)
				{
					Drawer.IsOpen = false;
					hasChart = false;
					CardControls.IsVisible = false;
					NoResults.IsVisible = true;
					await ShowData_Clicked_Async(null, null);
					fromHandleData = false;
					ShowHideBusy(false);
					return;
				}
				if (!hasChart)
				{
					await ShowData_Clicked_Async(null, null);
				}
				else
				{
					if (isSplit || isHeadline)
					{
						// On a phone, split and headline fall back to the single panel view.
						if (!isPhone)
						{
							await Split_Clicked_Async(null, null);
						}
						else
						{
							ShowPanel_Clicked(null, null);
						}

					}
					else
					{
						ShowPanel_Clicked(null, null);
					}
				}

				if (asOfDate != null)
				{
					// Today's date shows the time, any earlier date shows a short date.
					AsOfDate.Text = "(" + (string)toDate.Convert(asOfDate, typeof(string), JsonConvert.DeserializeObject<DateTime>(JsonConvert.SerializeObject(asOfDate)).Date != DateTime.Now.Date ? "ShortDate" : "LongTime", new CultureInfo(Application.Current.Properties["currentLanguage"] as string)) + ")";
				}
				else
				{
					AsOfDate.Text = "";
				}
				RenewListView();

				if (hasChart)
				{
					var data = sr.GridData;
					HtmlWebViewSource source = new HtmlWebViewSource();
					if (isiOS)
					{
						source.Html = data;
					}
					else
					{
						source.BaseUrl = Service.smdata.Server;
						source.Html = data;
					}
					webview.Source = source;
					// The JavaScript call and renderTime wait both finish before the list is
					// built.
					await CallJavascript(currentJSFunction, 150);
					await Task.Delay(renderTime);
				}
				var itemData = JArray.FromObject(reportData).ToObject<List<CustomDict>>();
				LoadSavedCardSettings(false);
				var convertedList = PerformStringCoversions(itemData, columnsFromShop);
				// Rows can drop out in conversion, so the converted count decides between list and
				// no-results.
				if (((List<CustomDict>)convertedList).Count != 0)
				{
					listView.ItemsSource = convertedList;
					listView.ItemTemplate = BuildTemplate();
					CardControls.IsVisible = true;
					NoResults.IsVisible = false;
				}
				else
				{
					CardControls.IsVisible = false;
					NoResults.IsVisible = true;
				}
				fromHandleData = false;
			}
			else
			{
				throw new Exception(sr.Exception.Message);
			}
		}
	}
}
