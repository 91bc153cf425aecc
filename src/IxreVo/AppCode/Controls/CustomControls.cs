/*
 * CustomLabel adds a bindable FontName string with no default or change handler; CustomEntry adds
 * nothing to Entry.
 */
using Xamarin.Forms;

namespace IxreVo
{
    public class CustomLabel : Label
    {
        public static readonly BindableProperty FontNameProperty =
            BindableProperty.Create(nameof(FontName), typeof(string), typeof(CustomLabel));

        public string FontName
        {
            get => (string)GetValue(FontNameProperty);
            set => SetValue(FontNameProperty, value);
        }
    }

    public class CustomEntry : Entry
    {
    }
}
