/*
 * One-way display converters, and each ConvertBack throws. ToDate turns a date into short-date or
 * long-time text. The others turn a number into currency, percent or fixed-decimal text, using the
 * format settings of the AppData bound to the first page in the navigation stack.
 */
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace IxreVo
{
    // A date (DateTime, JToken or ISO string) as "ShortDate" or "LongTime" in the given culture.
    public class ToDate : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A JToken is converted by Json.NET, a string is parsed with the invariant culture,
            // and anything else is unboxed, so null or any other type throws.
            DateTime date = value is JToken token ? token.ToObject<DateTime>()
                : value is string text ? DateTime.Parse(text, CultureInfo.InvariantCulture)
                : (DateTime)value;
            // Only the exact parameter "LongTime" gives the long time pattern "T". Any other
            // parameter, or none, gives the short date "d", both in the binding's culture.
            return date.ToString(parameter as string == "LongTime" ? "T" : "d", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    // Numbers in the company's format (AppData.NFI, AppData.CurrencyCode, set at the Dashboard's first load).
    public abstract class NumberFormatConverter : IValueConverter
    {
        /// <summary>
        /// Looked up on every conversion. The first stacked page must exist and carry an AppData
        /// binding context, otherwise the lookup throws.
        /// </summary>
        protected static AppData appdata => (AppData)Application.Current.MainPage.Navigation.NavigationStack[0].BindingContext;

        protected abstract string Format(decimal number);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value goes through Convert.ToDecimal with the invariant culture, so the string
            // "1.5" becomes 1.5 whatever the device culture is, and null becomes 0.
            return Format(System.Convert.ToDecimal(value, CultureInfo.InvariantCulture));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class ToCurrency : NumberFormatConverter
    {
        protected override string Format(decimal number)
        {
            // Cloned so that setting the symbol and the digits leaves the shared NFI unchanged.
            // For example, with a comma-grouping NFI and two decimal digits, 1234.5 gives 1,234.50
            // with the symbol placed by the NFI's currency pattern.
            var nfi = (NumberFormatInfo)appdata.NFI.Clone();
            nfi.CurrencySymbol = appdata.CurrencyCode.Symbol;
            nfi.CurrencyDecimalDigits = appdata.CurrencyCode.DecimalDigits;
            return number.ToString("C", nfi);
        }
    }

    public class ToPercent : NumberFormatConverter
    {
        /// <summary>
        /// "P" multiplies by 100, so 0.125 shows as 12.5 with the NFI's percent digits and sign,
        /// e.g. 12.50 %.
        /// </summary>
        protected override string Format(decimal number) => number.ToString("P", appdata.NFI);
    }

    public class ToRoundedDecimal0 : NumberFormatConverter
    {
        /// <summary>
        /// With a comma-grouping NFI, 1234.56 gives 1,235. The N1 to N3 classes keep one to three
        /// decimals in the same way.
        /// </summary>
        protected override string Format(decimal number) => number.ToString("N0", appdata.NFI);
    }

    public class ToRoundedDecimal1 : NumberFormatConverter
    {
        protected override string Format(decimal number) => number.ToString("N1", appdata.NFI);
    }

    public class ToRoundedDecimal2 : NumberFormatConverter
    {
        protected override string Format(decimal number) => number.ToString("N2", appdata.NFI);
    }

    public class ToRoundedDecimal3 : NumberFormatConverter
    {
        protected override string Format(decimal number) => number.ToString("N3", appdata.NFI);
    }
}
