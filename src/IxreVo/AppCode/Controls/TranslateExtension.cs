/*
 * Lets XAML show localized text: Text is looked up as a key in Languages for Languages.Culture,
 * and the key itself is shown when no entry is found.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreVo
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return Languages.ResourceManager.GetString(Text, Languages.Culture) ?? Text;
        }
    }
}
