// Stand-in for Syncfusion.SfListView.XForms (not served here): item views built from the templates, user picks and drags.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    /// <summary>
    /// ItemSpacing, AutoFitMode and LayoutManager below are only stored in this stub; the real
    /// SfListView uses them to space, size and arrange its items, with GridLayout spreading them
    /// over SpanCount columns.
    /// </summary>
    public enum AutoFitMode { None, Height }

    public enum SelectionMode { None, Single, Multiple }

    [Flags]
    public enum DragStartMode { None = 0, OnHold = 1, OnDragIndicator = 2 }

    public abstract class LayoutBase
    {
    }

    public class GridLayout : LayoutBase
    {
        public int SpanCount { get; set; } = 1;
    }

    public class DragDropController
    {
        public bool UpdateSource { get; set; }
    }

    public class DragIndicatorView : ContentView
    {
        public SfListView ListView { get; set; }
    }

    /// <summary>
    /// These args carry no item in this stub; the real ones name the appearing item in ItemData.
    /// </summary>
    public class ItemAppearingEventArgs : EventArgs
    {
    }

    public class QueryItemSizeEventArgs : EventArgs
    {
        public double ItemSize { get; set; }
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public IList<object> AddedItems { get; set; }
        public IList<object> RemovedItems { get; set; }
    }

    public class SfListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).OnItemsSourceChanged(o, n));
        public static readonly BindableProperty SelectedItemTemplateProperty = BindableProperty.Create(nameof(SelectedItemTemplate), typeof(DataTemplate), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).Schedule());

        private DataTemplate itemTemplate;
        private List<object> selected = new List<object>();
        private object selectedItem;
        private List<View> views = new List<View>();
        private bool pending;

        public SfListView()
        {
            DataSource = new global::Syncfusion.DataSource.DataSource(() => ItemsSource as IEnumerable);
        }

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => itemTemplate; set { itemTemplate = value; Schedule(); } }
        public DataTemplate SelectedItemTemplate { get => (DataTemplate)GetValue(SelectedItemTemplateProperty); set => SetValue(SelectedItemTemplateProperty, value); }
        public Thickness ItemSpacing { get; set; }
        public AutoFitMode AutoFitMode { get; set; }
        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;
        public DragStartMode DragStartMode { get; set; }
        public LayoutBase LayoutManager { get; set; }
        public bool IsScrollBarVisible { get; set; } = true;
        public global::Syncfusion.DataSource.DataSource DataSource { get; }
        public DragDropController DragDropController { get; } = new DragDropController();

        public object SelectedItem
        {
            get => selectedItem;
            set
            {
                var old = selected;
                selectedItem = value;
                selected = value == null ? new List<object>() : new List<object> { value };
                foreach (var item in old.Concat(selected).ToList())
                    Rebuild(item);
            }
        }

        public event EventHandler<ItemAppearingEventArgs> ItemAppearing;
        public event EventHandler<QueryItemSizeEventArgs> QueryItemSize;
        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

        public override IEnumerable<Element> LogicalChildren => views;

        public void RefreshView() => Schedule();

        // The user's tap on the item at this index of DataSource.DisplayItems.
        public void Pick(int index)
        {
            var item = DataSource.DisplayItems[index];
            var added = new List<object>();
            var removed = new List<object>();
            if (SelectionMode == SelectionMode.None || (SelectionMode == SelectionMode.Single && selected.Contains(item)))
                return;
            if (SelectionMode == SelectionMode.Single)
            {
                removed.AddRange(selected);
                selected = new List<object> { item };
                added.Add(item);
            }
            else if (selected.Remove(item))
                removed.Add(item);
            else
            {
                selected.Add(item);
                added.Add(item);
            }
            selectedItem = selected.LastOrDefault();
            foreach (var changed in added.Concat(removed))
                Rebuild(changed);
            SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs { AddedItems = added, RemovedItems = removed });
        }

        // The user's drag of the item at index `from` to index `to`.
        public void Drag(int from, int to)
        {
            if (DragStartMode == DragStartMode.None || !DragDropController.UpdateSource || !(ItemsSource is IList list))
                return;
            var item = list[from];
            list.RemoveAt(from);
            list.Insert(to, item);
            Schedule();
        }

        private void OnItemsSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnCollectionChanged;
            Schedule();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Schedule();

        // Item views are realized on the UI thread after the current work, as the native list does on its next layout pass.
        private void Schedule()
        {
            if (pending)
                return;
            pending = true;
            Device.BeginInvokeOnMainThread(Build);
        }

        /// <summary>
        /// Builds a view for every display item and raises QueryItemSize and ItemAppearing for each
        /// one, whereas the real list creates views only for the items in view.
        /// </summary>
        private void Build()
        {
            pending = false;
            foreach (var view in views)
                view.Parent = null;
            views = new List<View>();
            foreach (var item in DataSource.DisplayItems)
            {
                var view = CreateView(item);
                if (view != null)
                    views.Add(view);
            }
        }

        private void Rebuild(object item)
        {
            int index = DataSource.DisplayItems.IndexOf(item);
            if (pending || SelectedItemTemplate == null || index < 0 || index >= views.Count)
                return;
            var view = CreateView(item);
            if (view == null)
                return;
            views[index].Parent = null;
            views[index] = view;
        }

        private View CreateView(object item)
        {
            var template = selected.Contains(item) && SelectedItemTemplate != null ? SelectedItemTemplate : ItemTemplate;
            var content = template?.CreateContent();
            var view = content is ViewCell cell ? cell.View : content as View;
            if (view == null)
                return null;
            view.BindingContext = item;
            view.Parent = this;
            QueryItemSize?.Invoke(this, new QueryItemSizeEventArgs { ItemSize = view.HeightRequest > 0 ? view.HeightRequest : 50 });
            ItemAppearing?.Invoke(this, new ItemAppearingEventArgs());
            return view;
        }
    }
}

namespace Syncfusion.DataSource
{
    public class DataSource
    {
        private readonly Func<IEnumerable> source;

        internal DataSource(Func<IEnumerable> source)
        {
            this.source = source;
        }

        /// <summary>
        /// This is ItemsSource as it stands, read again each time; the real DataSource applies its
        /// sorting, grouping and filtering first.
        /// </summary>
        public IList<object> DisplayItems => source()?.Cast<object>().ToList() ?? new List<object>();
    }
}
