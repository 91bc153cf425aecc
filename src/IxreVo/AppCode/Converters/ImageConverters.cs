/*
 * Builds embedded-resource names for SVG images from the converter parameter and ignores the bound
 * value. Common images sit under Assets.Common. Language images sit under the folder stored in the
 * app's "languagePath" property, or under English when that property is absent. For example, the
 * parameter logo gives <assembly name>.Assets.Common.logo.svg.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace IxreVo
{
    public class CommonManipulator : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return $"{typeof(CommonManipulator).Assembly.GetName().Name}.Assets.Common.{parameter}.svg";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class LanguageManipulator : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A stored value is used as it is, so a stored null leaves an empty folder segment in
            // the name.
            var folder = Application.Current.Properties.TryGetValue("languagePath", out var path) ? path : "English";
            return $"{typeof(LanguageManipulator).Assembly.GetName().Name}.Assets.{folder}.{parameter}.svg";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
