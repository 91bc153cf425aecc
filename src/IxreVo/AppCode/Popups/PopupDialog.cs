/*
 * A popup page that wraps a view. The back button and a background tap complete PageClosedTask
 * with default(T) when the constructor flags allow it. Neither of them pops the page, so the
 * caller must pop it.
 */
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace IxreVo
{
    // Hosts a view as a popup; the caller completes PageClosedTaskCompletionSource and pops it.
    public class PopupDialog<T> : PopupPage
    {
        private readonly bool closeOnBackgroundClick;
        private readonly bool closeOnBackButton;

        public TaskCompletionSource<T> PageClosedTaskCompletionSource { get; } = new TaskCompletionSource<T>();
        public Task<T> PageClosedTask => PageClosedTaskCompletionSource.Task;

        public PopupDialog(View content, bool closeOnBackgroundClick = true, bool closeOnBackButton = true)
        {
            this.closeOnBackgroundClick = closeOnBackgroundClick;
            this.closeOnBackButton = closeOnBackButton;
            Content = content;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            (Content as IScanResultHandler)?.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            Close(closeOnBackButton);
            // Returning true consumes the back press, so no navigation happens even when closing
            // is not allowed.
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            Close(closeOnBackgroundClick);
            // Returning false keeps Rg.Plugins.Popup from removing the page itself; at most the
            // task completes.
            return false;
        }

        private void Close(bool allowed)
        {
            // TrySetResult ignores later calls, so the first close wins and any further taps do
            // nothing.
            if (allowed)
                PageClosedTaskCompletionSource.TrySetResult(default);
        }
    }
}
