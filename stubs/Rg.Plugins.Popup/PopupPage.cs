// Stand-in for Rg.Plugins.Popup (not served here): a popup page.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        protected virtual bool OnBackgroundClicked() => true;

        // The user's tap outside the popup's content.
        public bool SendBackgroundClick()
        {
            bool close = OnBackgroundClicked();
            if (close)
                Services.PopupNavigation.Instance.RemovePageAsync(this);
            return close;
        }
    }
}
