// Stand-in for Syncfusion.SfNavigationDrawer.XForms (not served here): holds its three views and whether the drawer is open.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfNavigationDrawer.XForms
{
    public enum Transition { SlideOnTop }

    public class SfNavigationDrawer : View
    {
        public static readonly BindableProperty TransitionProperty = BindableProperty.Create("Transition", typeof(Transition), typeof(SfNavigationDrawer), Transition.SlideOnTop);
        public static readonly BindableProperty DrawerHeaderHeightProperty = BindableProperty.Create("DrawerHeaderHeight", typeof(float), typeof(SfNavigationDrawer), 100f);
        public static readonly BindableProperty DrawerFooterHeightProperty = BindableProperty.Create("DrawerFooterHeight", typeof(float), typeof(SfNavigationDrawer), 0f);
        public static readonly BindableProperty ContentViewProperty = CreateViewProperty("ContentView");
        public static readonly BindableProperty DrawerHeaderViewProperty = CreateViewProperty("DrawerHeaderView");
        public static readonly BindableProperty DrawerContentViewProperty = CreateViewProperty("DrawerContentView");

        public SfNavigationDrawer()
        {
            SizeChanged += (s, e) => LayoutContent();
        }

        /// <summary>
        /// IsOpen is only stored here; the real drawer slides open or shut when it changes.
        /// </summary>
        public bool IsOpen { get; set; }

        public override IEnumerable<Element> LogicalChildren =>
            new[] { ContentViewProperty, DrawerHeaderViewProperty, DrawerContentViewProperty }.Select(p => GetValue(p) as View).Where(v => v != null);

        private static BindableProperty CreateViewProperty(string name) =>
            BindableProperty.Create(name, typeof(View), typeof(SfNavigationDrawer), null, propertyChanged: (b, o, n) =>
            {
                if (o is View old && old.Parent == b)
                    old.Parent = null;
                if (n is View view)
                    view.Parent = (Element)b;
                ((SfNavigationDrawer)b).LayoutContent();
            });

        /// <summary>
        /// Only ContentView gets bounds here, filling the control; the real one also places header
        /// and drawer views.
        /// </summary>
        private void LayoutContent()
        {
            if (Width > 0 && Height > 0)
                (GetValue(ContentViewProperty) as View)?.Layout(new Rectangle(0, 0, Width, Height));
        }
    }
}
