using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IxreVo
{
    public partial class NavigationScreen
    {
        public PageSwitcher PageSlider => new PageSwitcher(this);

        // Rebuilds the page on top of the stack (e.g. after a language change).
        public class PageSwitcher
        {
            private readonly NavigationScreen rootPage;

            public PageSwitcher(NavigationScreen rootPage)
            {
                this.rootPage = rootPage;
            }

            public Task ReloadCustomColors() => Task.CompletedTask;

            public async Task Switch(Type pageType)
            {
                INavigation navigation = rootPage.Navigation;
                Page current = navigation.NavigationStack[navigation.NavigationStack.Count - 1];
                // The new page builds its texts before its ctor applies the language, so apply it first.
                Languages.Culture = new CultureInfo(Application.Current.Properties["currentLanguage"] as string);
                var page = (Page)Activator.CreateInstance(pageType);
                page.BindingContext = current.BindingContext;
                navigation.InsertPageBefore(page, current);
                await navigation.PopAsync();
            }
        }
    }
}
