/*
 * A slider over the chart/data split ratio that resizes the first DashboardPage on the navigation
 * stack while the user drags it. The current ratio is shown when it lies between 0.1 and 0.9,
 * otherwise 0.5 is shown. The closing flag stops the live resizing.
 */
using System;
using System.Linq;
using IxreVo;
using Syncfusion.SfRangeSlider.XForms;
using Xamarin.Forms;

namespace Dashboards
{
    // Adjusts the chart/data split live; OK invokes ClosedEventHandler with sender = the ratio.
    public class SplitAdjusterView : ContentView
    {
        public EventHandler ClosedEventHandler { get; set; }
        public bool closing;

        public SplitAdjusterView(double contentGridHeight, double contentGridWidth)
        {
            var dashboardPage = Application.Current.MainPage.Navigation.NavigationStack.OfType<DashboardPage>().First();
            // The size passed to SetSplitSize is 0 when the grid is taller than it is wide, and
            // the grid width otherwise.
            float size = (float)(contentGridHeight > contentGridWidth ? 0 : contentGridWidth);
            double ratio = dashboardPage.GetCurrentRatio();
            var slider = new SfRangeSlider { Minimum = 0.1, Maximum = 0.9, Value = ratio >= 0.1 && ratio <= 0.9 ? ratio : 0.5 };
            slider.ValueChanging += (s, e) =>
            {
                // Once closing is set, further ValueChanging events no longer resize the page.
                if (!closing)
                    dashboardPage.SetSplitSize(size, e.Value);
            };
            var ok = new Button { Text = Languages.OK };
            ok.Clicked += (s, e) => ClosedEventHandler?.Invoke(slider.Value, e);
            Content = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = 10,
                VerticalOptions = LayoutOptions.Center,
                Children = { new Label { Text = Languages.AdjustSplit, FontAttributes = FontAttributes.Bold }, slider, ok }
            };
        }
    }
}
