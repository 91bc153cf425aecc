/*
 * Starts the app inside a NavigationPage whose root is NavigationScreen, the page that other
 * classes read as NavigationStack[0].
 */
using Xamarin.Forms;

namespace IxreVo
{
    public class App : Application
    {
        public App()
        {
            MainPage = new NavigationPage(new NavigationScreen());
        }
    }
}
