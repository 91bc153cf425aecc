using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreVo
{
    public partial class PromptDialog : global::Xamarin.Forms.ContentView
    {
        private global::Xamarin.Forms.Frame OuterFrame;
        private global::Xamarin.Forms.StackLayout PopupStack;
        private global::Xamarin.Forms.Label Title;
        private global::Xamarin.Forms.ScrollView MessageScroller;
        private global::Xamarin.Forms.Label Message;
        private global::Xamarin.Forms.StackLayout UserInputStack;

        private void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(PromptDialog));
            OuterFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "OuterFrame");
            PopupStack = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "PopupStack");
            Title = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "Title");
            MessageScroller = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ScrollView>(this, "MessageScroller");
            Message = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "Message");
            UserInputStack = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "UserInputStack");
        }
    }
}
