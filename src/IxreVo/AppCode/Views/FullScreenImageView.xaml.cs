/*
 * Shows an image, given as raw bytes, on a black full-screen view. The image's pixel size is read
 * through a platform IImageDimensions service to get its ratio. The image is then placed in an
 * AspectRatioContainer whose height limit is the main page's height. A tap makes the view ignore
 * further input and raises PageTappedHandler.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreVo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class FullScreenImageView : ContentView
    {
        byte[] imageArray;
        private Grid ImageStack;
        public EventHandler PageTappedHandler { get; set; }
        public FullScreenImageView(byte[] ImageArray)
        {
            ImageStack = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
            };
            // The main page must be a NavigationPage; otherwise navPage is null and the next line
            // throws.
            var navPage = Application.Current.MainPage as NavigationPage;
            navPage.BarBackgroundColor = Color.Black;
            BackgroundColor = Color.Black;
            Content = ImageStack;
            imageArray = ImageArray;
            var aspRatio = GetAspectRatio(imageArray);
            double containerPadding = 0;
            Image imgViewer = new Image
            {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromStream(() => new MemoryStream(imageArray))
            };
            ImageStack.Children.Add(new AspectRatioContainer(aspRatio, containerPadding, Application.Current.MainPage.Height, imgViewer));
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += Action_Clicked;
            GestureRecognizers.Add(tapGestureRecognizer);
        }
        double GetAspectRatio(byte[] array)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                double width = DependencyService.Get<IImageDimensions>().GetWidth(array);
                double height = DependencyService.Get<IImageDimensions>().GetHeight(array);
                // A reported height of zero makes the ratio infinite rather than throwing.
                return width / height;
            }
        }

        void Action_Clicked(object sender, EventArgs e)
        {
            // Input transparency lets later taps pass through to views beneath while the handler
            // removes or hides this view.
            InputTransparent = true;
            PageTappedHandler?.Invoke("", e);
        }
    }
}
