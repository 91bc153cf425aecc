/*
 * A StackLayout that builds one child view per item of ItemsSource from ItemDataTemplate. Setting
 * either property clears the children and builds them again, and nothing is built until both are
 * set.
 */
using System.Collections;
using Xamarin.Forms;

namespace IxreVo
{
    public class BindableStackLayout : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(BindableStackLayout), propertyChanged: Repopulate);

        public static readonly BindableProperty ItemDataTemplateProperty =
            BindableProperty.Create(nameof(ItemDataTemplate), typeof(DataTemplate), typeof(BindableStackLayout), propertyChanged: Repopulate);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemDataTemplate
        {
            get => (DataTemplate)GetValue(ItemDataTemplateProperty);
            set => SetValue(ItemDataTemplateProperty, value);
        }

        private static void Repopulate(BindableObject bindable, object oldValue, object newValue)
        {
            var layout = (BindableStackLayout)bindable;
            layout.Children.Clear();
            if (layout.ItemsSource == null || layout.ItemDataTemplate == null)
                return;

            foreach (var item in layout.ItemsSource)
            {
                // A template that yields a ViewCell gives its View; any other content is cast to
                // View.
                var content = layout.ItemDataTemplate.CreateContent();
                var view = content is ViewCell cell ? cell.View : (View)content;
                // Each child's BindingContext is its item, so bindings in the template resolve
                // against that item.
                view.BindingContext = item;
                layout.Children.Add(view);
            }
        }
    }
}
