// Stand-in for Rg.Plugins.Popup (not served here): the popup stack shown above the page.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();

        private class PopupNavigationImpl : IPopupNavigation
        {
            private readonly List<PopupPage> stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => stack;

            /// <summary>
            /// This stub ignores animate, so pages appear and leave at once, while Rg.Plugins.Popup
            /// animates them when it is true.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                stack.Add(page);
                page.Parent = Application.Current;
                DeviceHost.Show(page);
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true) =>
                stack.Count == 0 ? Task.FromException(new IndexOutOfRangeException("No Page in PopupStack")) : RemovePageAsync(stack[stack.Count - 1], animate);

            public Task PopAllAsync(bool animate = true)
            {
                while (stack.Count > 0)
                    RemovePageAsync(stack[stack.Count - 1], animate);
                return Task.CompletedTask;
            }

            public Task RemovePageAsync(PopupPage page, bool animate = true)
            {
                if (stack.Remove(page))
                {
                    page.SendDisappearing();
                    page.Parent = null;
                }
                return Task.CompletedTask;
            }
        }
    }
}
