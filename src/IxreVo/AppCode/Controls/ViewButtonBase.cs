/*
 * Content views that act as buttons. A tap gesture raises Clicked unless the view is disabled or
 * ClickDisabled is set. Changes to the background colour, SquareCorners or CornerRadius call the
 * virtual OnAppearanceChanged, which does nothing here and which subclasses may override to
 * restyle. ViewButton adds an InnerView property whose value becomes the view's Content.
 */
using System;
using Xamarin.Forms;

namespace IxreVo
{
    public class ViewButtonBase : ContentView
    {
        public static readonly BindableProperty ButtonBackgroundColorProperty =
            BindableProperty.Create(nameof(ButtonBackgroundColor), typeof(Color), typeof(ViewButtonBase), Color.Transparent, propertyChanged: AppearanceChanged);

        /// <summary>
        /// Has no change callback because it is read only when a tap arrives, so changing it needs
        /// no restyle.
        /// </summary>
        public static readonly BindableProperty ClickDisabledProperty =
            BindableProperty.Create(nameof(ClickDisabled), typeof(bool), typeof(ViewButtonBase), false);

        public static readonly BindableProperty SquareCornersProperty =
            BindableProperty.Create(nameof(SquareCorners), typeof(bool), typeof(ViewButtonBase), false, propertyChanged: AppearanceChanged);

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(ViewButtonBase), 10d, propertyChanged: AppearanceChanged);

        public event EventHandler Clicked;

        public Color ButtonBackgroundColor
        {
            get => (Color)GetValue(ButtonBackgroundColorProperty);
            set => SetValue(ButtonBackgroundColorProperty, value);
        }

        public bool ClickDisabled
        {
            get => (bool)GetValue(ClickDisabledProperty);
            set => SetValue(ClickDisabledProperty, value);
        }

        /// <summary>
        /// A second name for ClickDisabled; both names read and write the same bindable value.
        /// </summary>
        public bool IsClickDisabled
        {
            get => ClickDisabled;
            set => ClickDisabled = value;
        }

        public bool SquareCorners
        {
            get => (bool)GetValue(SquareCornersProperty);
            set => SetValue(SquareCornersProperty, value);
        }

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public ViewButtonBase()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                // Both flags are checked at tap time, so ClickDisabled blocks clicks without
                // changing IsEnabled, and a handler added after construction still fires.
                if (IsEnabled && !ClickDisabled)
                    Clicked?.Invoke(this, EventArgs.Empty);
            };
            GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// Called after any of the three appearance properties changes, including when a value is
        /// set in XAML.
        /// </summary>
        protected virtual void OnAppearanceChanged()
        {
        }

        /// <summary>
        /// Static because BindableProperty callbacks are static; it forwards the change to the
        /// instance's virtual hook.
        /// </summary>
        private static void AppearanceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ViewButtonBase)bindable).OnAppearanceChanged();
        }
    }

    public class ViewButton : ViewButtonBase
    {
        /// <summary>
        /// Has no default value, so InnerView starts as null. Each assignment replaces Content with
        /// the new view, and setting null clears it. Content set directly is not reflected back in
        /// InnerView.
        /// </summary>
        public static readonly BindableProperty InnerViewProperty =
            BindableProperty.Create(nameof(InnerView), typeof(View), typeof(ViewButton),
                propertyChanged: (bindable, oldValue, newValue) => ((ViewButton)bindable).Content = (View)newValue);

        public View InnerView
        {
            get => (View)GetValue(InnerViewProperty);
            set => SetValue(InnerViewProperty, value);
        }
    }
}
