/*
 * Shows the dashboard's card tab view as a popup and waits for it to close. Before pushing it, the
 * page attaches event handlers to the list's leading display items; afterwards it detaches them
 * from the same items and refreshes the list. The popup's result reaches the waiting code through
 * the page's PopupEventHandler. Two template properties build the title row and a header row with
 * a blue background for panels bound to PanelTitle.
 */
using System;
using System.Threading.Tasks;
using IxreVo;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using Syncfusion.SfNavigationDrawer.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Dashboards
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DashboardPage : ContentPage
	{
        #region Expand Card
        private async Task ShowCardTabView()
        {
            int count = 0;
            foreach (CustomDict dict in this.listView.DataSource.DisplayItems)
            {
                // The post-increment compares before adding one, so counts 0 through 100 pass and
                // at most 101 items are handled.
                if (count++ > 100) break;
                dict.AttachEventHandler();
            }

            CardTabView cardControls = new CardTabView() { BindingContext = appdata };
            PopupDialog<string> controls = new PopupDialog<string>(cardControls,false, false);
            controls.BackgroundColor = Color.Transparent;
            // Whatever invokes this handler supplies the closing string; TrySetResult makes later
            // calls harmless once the task has finished.
            this.PopupEventHandler = (str, obj) =>
            {
                controls.PageClosedTaskCompletionSource.TrySetResult((string)str);
            };
            await PopupNavigation.Instance.PushAsync(controls, true);
            // Only completes when PopupEventHandler fires, so busy state and input stay unchanged
            // until then.
            await controls.PageClosedTask;
            this.ShowHideBusy(false);
            this.InputTransparent = false;
            int count2 = 0;
            // Uses the same 101-item cap as the attach loop so the handlers removed match the ones
            // added, provided DisplayItems has not changed in between.
            foreach (CustomDict dict in this.listView.DataSource.DisplayItems)
            {
                if (count2++ > 100) break;
                dict.DetachEventHandler();
            }
            this.listView.RefreshView();
            // The dialog stays on the popup stack until here; it is removed without animation
            // after the list has been refreshed.
            await PopupNavigation.Instance.PopAsync(false);
        }
        #endregion
        #region Template
        private DataTemplate TitleTemplate
        {
            get
            {
                // Each read of the property builds a new DataTemplate.
                return new DataTemplate(() =>
                {
                    StackLayout titleLayout = new StackLayout() { Orientation = StackOrientation.Horizontal, Spacing = 0, HeightRequest = 40, HorizontalOptions = LayoutOptions.FillAndExpand };
                    titleLayout.Children.Add(new BoxView() { Color = Color.Transparent, WidthRequest = 30 });
                    CustomLabel title = new CustomLabel()
                    {
                        TextColor = Color.Black,
                        FontSize = 16,
                        VerticalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        FontName = "Gotham-Medium"
                    };
                    title.SetBinding(CustomLabel.TextProperty, new Binding("PanelTitle"));
                    titleLayout.Children.Add(title);
                    return titleLayout;
                });
            }
        }

        private DataTemplate HeaderTemplate
        {
            get
            {
                return new DataTemplate(() =>
                {
                    BoxView topRow = new BoxView() { Color = Color.DodgerBlue, HorizontalOptions = LayoutOptions.FillAndExpand };
                    StackLayout headerTitleLayout = new StackLayout() { Orientation = StackOrientation.Horizontal, Spacing = 0, HeightRequest = 40, HorizontalOptions=LayoutOptions.FillAndExpand };
                    CustomLabel headerTitle = new CustomLabel()
                    {
                        TextColor = Color.White,
                        FontSize = 16,
                        FontName = "Gotham-Medium",
                        VerticalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };
                    headerTitle.SetBinding(CustomLabel.TextProperty, new Binding("PanelTitle"));
                    headerTitleLayout.Children.Add(new BoxView() { Color = Color.Transparent, WidthRequest = 30 });
                    headerTitleLayout.Children.Add(headerTitle);
                    // Both children sit in the grid's single cell, so the blue BoxView fills the
                    // area behind the title row.
                    Grid header = new Grid();
                    header.Children.Add(topRow);
                    header.Children.Add(headerTitleLayout);
                    return header;
                });
            }
        }
        #endregion
    }
}
