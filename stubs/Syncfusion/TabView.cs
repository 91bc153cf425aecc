// Stand-in for Syncfusion.SfTabView.XForms (not served here): tab items whose contents hold their values.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    /// <summary>
    /// This stub keeps only Color, while the Syncfusion class also sets the indicator's position
    /// and stroke thickness.
    /// </summary>
    public class SelectionIndicatorSettings
    {
        public Color Color { get; set; }
    }

    public class SfTabItem : Element
    {
        private View content;
        internal SfTabView Owner;

        public string Title { get; set; }
        public Color SelectionColor { get; set; }
        public double TitleFontSize { get; set; }

        public View Content
        {
            get => content;
            set
            {
                if (content != null && content.Parent == Owner)
                    content.Parent = null;
                content = value;
                if (content != null && Owner != null)
                    content.Parent = Owner;
            }
        }
    }

    [ContentProperty("Items")]
    public class SfTabView : View
    {
        public SfTabView()
        {
            Items.CollectionChanged += (s, e) =>
            {
                foreach (SfTabItem item in e.NewItems ?? new SfTabItem[0])
                {
                    item.Owner = this;
                    item.Content = item.Content;
                }
            };
        }

        public ObservableCollection<SfTabItem> Items { get; } = new ObservableCollection<SfTabItem>();
        public int VisibleHeaderCount { get; set; }
        public Color TabHeaderBackgroundColor { get; set; }
        public SelectionIndicatorSettings SelectionIndicatorSettings { get; set; } = new SelectionIndicatorSettings();
        public double TabHeight { get; set; } = 48;

        public override IEnumerable<Element> LogicalChildren => Items.Select(i => i.Content).Where(c => c != null);
    }
}
