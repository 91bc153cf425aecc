using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreVo
{
    public partial class NavigationScreen : global::Xamarin.Forms.ContentPage
    {
        private global::IxreVo.SVG E2Logo;
        private global::Xamarin.Forms.Label AppName;
        private global::Xamarin.Forms.Label Copyright;
        private global::Xamarin.Forms.Label BuildVersion;
        private global::Xamarin.Forms.ActivityIndicator ActivityIndicator;

        private void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(NavigationScreen));
            E2Logo = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVG>(this, "E2Logo");
            AppName = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "AppName");
            Copyright = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "Copyright");
            BuildVersion = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "BuildVersion");
            ActivityIndicator = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ActivityIndicator>(this, "ActivityIndicator");
        }
    }
}
