/*
 * Shows a language picker and reports the choice through LanguagesEventHandler, with a Languages
 * value as the sender. The constructor picks the prompt font from physical screen size, sets the
 * stack width now and on every main-page resize, and recomputes flag height and cancel width when
 * the stack resizes. Until replaced, the handler only detaches the page-resize subscription.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreVo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeLanguageView : ContentView
    {
        public EventHandler LanguagesEventHandler { get; set; } = null;

        public ChangeLanguageView()
        {
            this.InitializeComponent();
            
            if(DependencyService.Get<IScreenSizeInches>().GetScreenSizeInches() < 8)
            {
                ChangeLanguageQ.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            }
            else
            {
                ChangeLanguageQ.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            }
            // Called once with null arguments, which the method never reads, so the width is set
            // before any resize.
            MainPage_SizeChanged(null, null);
            Xamarin.Forms.Application.Current.MainPage.SizeChanged += MainPage_SizeChanged;
            LanguagesEventHandler = (sender, e) => Xamarin.Forms.Application.Current.MainPage.SizeChanged -= MainPage_SizeChanged;
            LanguageStack.SizeChanged += Sizing;
        }

        void MainPage_SizeChanged(object sender, EventArgs e)
        {
            Page p = Application.Current.MainPage;
            if(p.Height > p.Width)
            {
                LanguageStack.WidthRequest = p.Width;
            }
            else
            {
                // In landscape the stack takes three fifths of the page width, so a page 1000 wide
                // gives 600.
                LanguageStack.WidthRequest = p.Width * 3/5;
            }
            
        }

        private void Sizing(object sender, EventArgs e)
        {
            // Three flags share the row, so padding and two gaps are removed before dividing;
            // width 320, padding 20 and spacing 5 give 96.67, and a height of about 93.06.
            var flagwidth = (LanguageStack.Width - (LanguageStack.Padding.HorizontalThickness + (2 * Flags.Spacing)))/ 3;
            Flags.HeightRequest = flagwidth * (95d / 98d);
            CancelButton.WidthRequest = Width/4;
        }
        
        private void English_Clicked(object sender, EventArgs e)
        {
            LanguagesEventHandler?.Invoke(Languages.English, e);
        }

        private void Spanish_Clicked(object sender, EventArgs e)
        {
            LanguagesEventHandler?.Invoke(Languages.Spanish, e);
        }

        private void French_Clicked(object sender, EventArgs e)
        {
            LanguagesEventHandler?.Invoke(Languages.French, e);
        }

        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            LanguagesEventHandler?.Invoke(Languages.Cancel, e);
        }
    }
}
