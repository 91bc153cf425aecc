using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreVo
{
    public partial class ChangeLanguageView : global::Xamarin.Forms.ContentView
    {
        private global::Xamarin.Forms.Frame OuterFrame;
        private global::Xamarin.Forms.StackLayout LanguageStack;
        private global::Xamarin.Forms.Label ChangeLanguageQ;
        private global::Xamarin.Forms.StackLayout Flags;
        private global::IxreVo.SVGImageButton English;
        private global::IxreVo.SVGImageButton Spanish;
        private global::IxreVo.SVGImageButton French;
        private global::Xamarin.Forms.Button CancelButton;

        private void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ChangeLanguageView));
            OuterFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "OuterFrame");
            LanguageStack = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "LanguageStack");
            ChangeLanguageQ = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "ChangeLanguageQ");
            Flags = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "Flags");
            English = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton>(this, "English");
            Spanish = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton>(this, "Spanish");
            French = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton>(this, "French");
            CancelButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "CancelButton");
        }
    }
}
