// Stand-in for Xamarin.Forms (not served here): application, pages and navigation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        Page mainPage;
        ResourceDictionary resources;

        public Application()
        {
            Current = this;
            string file = DeviceHost.PropertiesFile;
            if (file != null && File.Exists(file))
            {
                Properties = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file)) ?? Properties;
            }
        }

        public static Application Current { get; set; }

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary());
            set => resources = value;
        }

        public Page MainPage
        {
            get => mainPage;
            set
            {
                if (mainPage != null)
                {
                    mainPage.SendDisappearing();
                    mainPage.Parent = null;
                }
                mainPage = value;
                if (value != null)
                {
                    value.Parent = this;
                    DeviceHost.Show(value);
                }
            }
        }

        /// <summary>
        /// Here the JSON file named by DeviceHost.PropertiesFile is written synchronously before
        /// the completed task is returned, and nothing is written when that path is null, unlike
        /// Xamarin.Forms, which saves asynchronously through its platform storage service.
        /// </summary>
        public Task SavePropertiesAsync()
        {
            if (DeviceHost.PropertiesFile != null)
            {
                File.WriteAllText(DeviceHost.PropertiesFile, JsonConvert.SerializeObject(Properties, Formatting.Indented));
            }
            return Task.CompletedTask;
        }

        // The head sends sleep when the app leaves the screen; Properties are saved then.
        public void SendSleep() => SavePropertiesAsync();
    }

    public class Page : VisualElement
    {
        bool hasAppeared;
        INavigation navigation;

        internal bool IsShown;

        public INavigation Navigation => navigation ?? (navigation = new PageNavigation(this));

        public Task DisplayAlert(string title, string message, string cancel) => DeviceHost.Alert(this, title, message, cancel, null);

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) => DeviceHost.Alert(this, title, message, accept, cancel);

        protected virtual void OnAppearing()
        {
        }

        protected virtual bool OnBackButtonPressed() => false;

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        /// <summary>
        /// No Appearing event exists in this stub, unlike Xamarin.Forms; OnAppearing runs once per
        /// appearance because hasAppeared blocks repeats until SendDisappearing clears it.
        /// </summary>
        public void SendAppearing()
        {
            if (hasAppeared)
            {
                return;
            }
            hasAppeared = true;
            OnAppearing();
            (ShownChild as Page)?.SendAppearing();
        }

        /// <summary>
        /// Unlike Xamarin.Forms, no OnDisappearing override runs and no Disappearing event is
        /// raised here: only the flag is cleared and the shown child page is told in turn.
        /// </summary>
        public void SendDisappearing()
        {
            if (!hasAppeared)
            {
                return;
            }
            hasAppeared = false;
            (ShownChild as Page)?.SendDisappearing();
        }

        // The page a container page shows (NavigationPage: the page on top).
        internal virtual Element ShownChild => null;

        internal override void LayoutContent() => LayoutChild(ShownChild as VisualElement, default(Thickness));
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ContentPage), null,
            propertyChanged: (bindable, oldValue, newValue) => ContentView.Reparent((Element)bindable, oldValue, newValue));

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public override IEnumerable<Element> LogicalChildren => Content == null ? Enumerable.Empty<Element>() : new Element[] { Content };

        internal override Element ShownChild => Content;
    }

    /// <summary>
    /// This interface has fewer members than Xamarin.Forms' INavigation, with no PopModalAsync,
    /// RemovePage or animated overloads, so in this stub a modal page is popped only through
    /// NavigationPage.OnBackButtonPressed.
    /// </summary>
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task<Page> PopAsync();
        Task PopToRootAsync();
        void InsertPageBefore(Page page, Page before);
        Task PushModalAsync(Page page);
    }

    // A page's navigation: that of the NavigationPage it is in, else that of Application.Current.MainPage.
    sealed class PageNavigation : INavigation
    {
        readonly Page page;

        public PageNavigation(Page page)
        {
            this.page = page;
        }

        NavigationPage Target
        {
            get
            {
                for (Element element = page; element != null; element = element.Parent)
                {
                    if (element is NavigationPage navigationPage)
                    {
                        return navigationPage;
                    }
                }
                return Application.Current?.MainPage as NavigationPage
                    ?? throw new InvalidOperationException("The page is not inside a NavigationPage.");
            }
        }

        public IReadOnlyList<Page> NavigationStack => Target.Stack;
        public IReadOnlyList<Page> ModalStack => Target.Modals;
        public Task PushAsync(Page page) => Target.Push(page);
        public Task<Page> PopAsync() => Target.Pop();
        public Task PopToRootAsync() => Target.PopToRoot();
        public void InsertPageBefore(Page page, Page before) => Target.InsertBefore(page, before);
        public Task PushModalAsync(Page page) => Target.PushModal(page);
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create("BarBackgroundColor", typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);

        readonly List<Page> stack = new List<Page>();
        /// <summary>
        /// Modal pages are kept on this NavigationPage here, so a page outside any NavigationPage,
        /// when MainPage is not one either, cannot push a modal (PageNavigation throws);
        /// Xamarin.Forms keeps one modal stack for the application.
        /// </summary>
        readonly List<Page> modals = new List<Page>();

        public NavigationPage()
        {
            Stack = stack.AsReadOnly();
            Modals = modals.AsReadOnly();
        }

        public NavigationPage(Page root) : this()
        {
            root.Parent = this;
            stack.Add(root);
        }

        internal IReadOnlyList<Page> Stack { get; }
        internal IReadOnlyList<Page> Modals { get; }

        public Page CurrentPage => stack.LastOrDefault();

        public Color BarBackgroundColor
        {
            get => (Color)GetValue(BarBackgroundColorProperty);
            set => SetValue(BarBackgroundColorProperty, value);
        }

        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

        public override IEnumerable<Element> LogicalChildren => stack.Concat(modals);

        internal override Element ShownChild => modals.LastOrDefault() ?? CurrentPage;

        internal Task Push(Page page) => Show(stack, page);

        Task Show(List<Page> pages, Page page)
        {
            Page covered = (Page)ShownChild;
            page.Parent = this;
            pages.Add(page);
            covered?.SendDisappearing();
            DeviceHost.Show(page);
            return Task.CompletedTask;
        }

        internal Task<Page> Pop()
        {
            if (stack.Count < 2)
            {
                return Task.FromResult<Page>(null);
            }
            Page page = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            page.SendDisappearing();
            page.Parent = null;
            Reveal();
            return Task.FromResult(page);
        }

        internal Task PopToRoot()
        {
            if (stack.Count < 2)
            {
                return Task.CompletedTask;
            }
            CurrentPage.SendDisappearing();
            foreach (Page page in stack.Skip(1).ToList())
            {
                stack.Remove(page);
                page.Parent = null;
            }
            Reveal();
            return Task.CompletedTask;
        }

        internal void InsertBefore(Page page, Page before)
        {
            page.Parent = this;
            stack.Insert(stack.IndexOf(before), page);
        }

        internal Task PushModal(Page page) => Show(modals, page);

        internal Task<Page> PopModal()
        {
            Page page = modals.LastOrDefault();
            if (page != null)
            {
                modals.Remove(page);
                page.SendDisappearing();
                page.Parent = null;
                Reveal();
            }
            return Task.FromResult(page);
        }

        void Reveal()
        {
            Page revealed = (Page)ShownChild;
            LayoutChild(revealed, default(Thickness));
            revealed.SendAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            Page top = (Page)ShownChild;
            if (top == null || top.SendBackButtonPressed())
            {
                return top != null;
            }
            if (modals.Count > 0)
            {
                PopModal();
                return true;
            }
            if (stack.Count > 1)
            {
                Pop();
                return true;
            }
            return false;
        }
    }
}
