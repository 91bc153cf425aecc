/*
 * Sizes a ContentView to a fixed width-to-height ratio that fits inside the available width, less
 * padding, and a maximum height. The constructor stores the ratio, padding and height limit and
 * wraps the given image. OnMeasure then picks either the width-limited or the height-limited box,
 * depending on whether the ratio is square, wide or tall.
 */
using System;
using Xamarin.Forms;

namespace IxreVo
{
    public class AspectRatioContainer : ContentView
    {
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // An unbounded or NaN width constraint is replaced by the main page's width, so the
            // arithmetic below always starts from a finite number.
            if (double.IsNaN(widthConstraint) || widthConstraint == double.PositiveInfinity)
            {
                widthConstraint = Application.Current.MainPage.Width;
            }
            double width = widthConstraint - ContainerPadding;
            double height;
            // A square ratio uses the width for both sides and does not check ContainerHeight.
            if (AspectRatio == 1)
            {
                height = width;
            }
            else if (AspectRatio > 1)
            {
                // For a wide ratio, e.g. 2 with width 400, the height is 200; it is kept if below
                // ContainerHeight.
                double calculatedHeight = width * (1 / AspectRatio);
                if (calculatedHeight < ContainerHeight)
                {
                    height = calculatedHeight;
                }
                else
                {
                    // Height-limited case: for ratio 2 and ContainerHeight 150, the box becomes
                    // 300 by 150.
                    height = ContainerHeight;
                    width = ContainerHeight * AspectRatio;
                }
            }
            else
            {
                // For a tall ratio, e.g. 0.5 with ContainerHeight 600, the width would be 300;
                // with 400 available, the box becomes 300 by 600.
                double calculatedWidth = ContainerHeight * AspectRatio;
                if (calculatedWidth < width)
                {
                    width = calculatedWidth;
                    height = ContainerHeight;
                }
                else
                {
                    // Otherwise the width is kept, so a width of 200 gives a height of 400.
                    height = width * (1 / AspectRatio);
                }
            }
            return new SizeRequest(new Size(width, height));
        }

        public AspectRatioContainer(Double aspectRatio, Double containerPadding, Double containerHeight, Image content)
        {
            AspectRatio = aspectRatio;
            ContainerPadding = containerPadding;
            ContainerHeight = containerHeight;
            Content = content;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            base.OnMeasure(Application.Current.MainPage.Width, double.PositiveInfinity);
        }

        public double AspectRatio { get; set; }
        public double ContainerPadding { get; set; }
        public double ContainerHeight { get; set; }
    }
}
