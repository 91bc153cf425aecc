/*
 * XAML layout helpers. They pick a font size by screen size, invert a boolean, pick a text colour
 * by parameter, and give list rows a white or light grey background by the item's position in the
 * root AppData's list view.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace IxreVo
{
    public class LabelSizing : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter is "tablet,phone", e.g. "18,14". A screen under 7.9 inches gets 14,
            // and anything larger gets 18; the bound value is not read.
            var sizes = ((string)parameter).Split(',');
            bool isPhone = DependencyService.Get<IScreenSizeInches>().GetScreenSizeInches() < 7.9;
            return double.Parse(sizes[isPhone ? 1 : 0], CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class FlippedBoolean : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not true, including null or a non-bool, gives true, and the same
            // rule runs in both directions.
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }

    public class TextColorAlternator : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the parameter "light" gives gray; the bound value is not read.
            return parameter as string == "light" ? Color.Gray : Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BackgroundColorAlternator : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var rootPage = (NavigationScreen)Application.Current.MainPage.Navigation.NavigationStack[0];
            var items = ((AppData)rootPage.BindingContext).ListView?.DataSource?.DisplayItems;
            // An item that is not found gives -1, which is odd, so the row is grey. With no list
            // view or data source the index is 0, so the row is white.
            int index = items?.IndexOf(value) ?? 0;
            return index % 2 == 0 ? Color.White : Color.FromRgb(237, 237, 237);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
