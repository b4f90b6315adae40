// Stand-in for Syncfusion.SfListView.XForms (SfListView, its DataSource, its event args): items realized from templates for the console host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Syncfusion.DataSource
{
    /// <summary>The list's view of its source: the items that pass <see cref="Filter"/>.</summary>
    public class DataSource
    {
        internal IEnumerable Source { get; set; }

        internal event EventHandler Refreshed;

        public Predicate<object> Filter { get; set; }

        public IReadOnlyList<object> DisplayItems
        {
            get
            {
                var items = Source?.Cast<object>().ToList() ?? new List<object>();
                var filter = Filter;
                return filter == null ? items : items.Where(i => filter(i)).ToList();
            }
        }

        public void RefreshFilter()
        {
            Refreshed?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode
    {
        None,
        Height,
        DynamicHeight
    }

    public enum SelectionMode
    {
        None,
        Single,
        SingleDeselect,
        Multiple
    }

    public enum ScrollToPosition
    {
        Start,
        MakeVisible,
        Center,
        End
    }

    public enum SwipeDirection
    {
        Left,
        Right
    }

    public abstract class LayoutBase : BindableObject
    {
    }

    public class GridLayout : LayoutBase
    {
        public static readonly BindableProperty SpanCountProperty = BindableProperty.Create(nameof(SpanCount), typeof(int), typeof(GridLayout), 2);

        public int SpanCount { get => (int)GetValue(SpanCountProperty); set => SetValue(SpanCountProperty, value); }
    }

    /// <summary>The app compares ScrollStateChangedEventArgs.ScrollState with this name.</summary>
    public class ItemTappedEventArgs : EventArgs
    {
        public object ItemData { get; internal set; }

        public int ItemIndex { get; internal set; }

        public Point Position { get; internal set; }
    }

    public class ItemDoubleTappedEventArgs : ItemTappedEventArgs
    {
    }

    public class ItemHoldingEventArgs : ItemTappedEventArgs
    {
    }

    public class ListViewLoadedEventArgs : EventArgs
    {
    }

    public class ItemSwipingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A list whose items are realized at once as cells (a template's View is wrapped in a ViewCell), one per
    /// displayed item with the item as BindingContext, and kept in step with the source collection and the filter.
    /// The console host reads <see cref="RealizedCells"/> and touches items through the Raise*/Swipe methods.
    /// </summary>
    public class SfListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).OnItemTemplateChanged());
        public static readonly BindableProperty LeftSwipeTemplateProperty = BindableProperty.Create(nameof(LeftSwipeTemplate), typeof(DataTemplate), typeof(SfListView), null);
        public static readonly BindableProperty RightSwipeTemplateProperty = BindableProperty.Create(nameof(RightSwipeTemplate), typeof(DataTemplate), typeof(SfListView), null);
        public static readonly BindableProperty AllowSwipingProperty = BindableProperty.Create(nameof(AllowSwiping), typeof(bool), typeof(SfListView), false);
        /// <summary>
        /// AutoFitMode, ItemSpacing, HeaderSize and LayoutManager only hold values here, since
        /// nothing is measured or laid out, unlike Syncfusion, which sizes and arranges rows from
        /// them.
        /// </summary>
        public static readonly BindableProperty AutoFitModeProperty = BindableProperty.Create(nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None);
        /// <summary>
        /// SelectionMode is only stored: this stub keeps no selection and draws none when an item
        /// is tapped, unlike Syncfusion, whose list selects tapped items according to this mode.
        /// </summary>
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfListView), SelectionMode.Single);
        public static readonly BindableProperty ItemSizeProperty = BindableProperty.Create(nameof(ItemSize), typeof(double), typeof(SfListView), 40d);
        public static readonly BindableProperty ItemSpacingProperty = BindableProperty.Create(nameof(ItemSpacing), typeof(Thickness), typeof(SfListView), default(Thickness));
        public static readonly BindableProperty HeaderSizeProperty = BindableProperty.Create(nameof(HeaderSize), typeof(double), typeof(SfListView), 0d);
        public static readonly BindableProperty ExpandedCommandProperty = BindableProperty.Create(nameof(ExpandedCommand), typeof(System.Windows.Input.ICommand), typeof(SfListView), null);
        public static readonly BindableProperty LayoutManagerProperty = BindableProperty.Create(nameof(LayoutManager), typeof(LayoutBase), typeof(SfListView), null,
            propertyChanged: (b, o, n) => { if (n != null) SetInheritedBindingContext((BindableObject)n, ((SfListView)b).BindingContext); });

        private readonly List<Cell> _cells = new List<Cell>();
        private readonly List<object> _items = new List<object>();
        private readonly Syncfusion.DataSource.DataSource _dataSource = new Syncfusion.DataSource.DataSource();
        private bool _loadedPosted;

        public SfListView()
        {
            _dataSource.Refreshed += (s, e) => Rebuild();
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public event EventHandler<ItemHoldingEventArgs> ItemHolding;

        /// <summary>
        /// This stub never raises ItemDoubleTapped and has no Raise method for it, unlike
        /// Syncfusion, which raises it on a double tap.
        /// </summary>
        public event EventHandler<ItemDoubleTappedEventArgs> ItemDoubleTapped;

        public event EventHandler<ListViewLoadedEventArgs> Loaded;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        public DataTemplate LeftSwipeTemplate { get => (DataTemplate)GetValue(LeftSwipeTemplateProperty); set => SetValue(LeftSwipeTemplateProperty, value); }

        public DataTemplate RightSwipeTemplate { get => (DataTemplate)GetValue(RightSwipeTemplateProperty); set => SetValue(RightSwipeTemplateProperty, value); }

        public bool AllowSwiping { get => (bool)GetValue(AllowSwipingProperty); set => SetValue(AllowSwipingProperty, value); }

        public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }

        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }

        public double ItemSize { get => (double)GetValue(ItemSizeProperty); set => SetValue(ItemSizeProperty, value); }

        public Thickness ItemSpacing { get => (Thickness)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }

        public double HeaderSize { get => (double)GetValue(HeaderSizeProperty); set => SetValue(HeaderSizeProperty, value); }

        public System.Windows.Input.ICommand ExpandedCommand { get => (System.Windows.Input.ICommand)GetValue(ExpandedCommandProperty); set => SetValue(ExpandedCommandProperty, value); }
        public LayoutBase LayoutManager { get => (LayoutBase)GetValue(LayoutManagerProperty); set => SetValue(LayoutManagerProperty, value); }

        public Syncfusion.DataSource.DataSource DataSource => _dataSource;

        /// <summary>For the host: one realized cell per displayed item, in order.</summary>
        public IReadOnlyList<Cell> RealizedCells => _cells;

        /// <summary>For the host: the displayed items, in the order of <see cref="RealizedCells"/>.</summary>
        public IReadOnlyList<object> DisplayItems => _items;

        /// <summary>For the host: the item whose swipe view is open, and that view (null when nothing is swiped).</summary>
        public object SwipedItem { get; private set; }

        public View SwipeView { get; private set; }

        /// <summary>The item the last ScrollTo brought into view.</summary>
        public object ScrolledToItem { get; private set; }

        public override IReadOnlyList<Element> LogicalChildren =>
            SwipeView == null ? (IReadOnlyList<Element>)_cells : _cells.Cast<Element>().Concat(new[] { SwipeView }).ToList();

        /// <summary>
        /// Only the item is recorded: position and disableAnimation are ignored and nothing
        /// scrolls, unlike Syncfusion, which scrolls the list to bring the item into view.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool disableAnimation)
        {
            ScrolledToItem = item;
        }

        public void ResetSwipe(bool canAnimate = false)
        {
            if (SwipeView != null)
            {
                OnChildRemoved(SwipeView);
            }
            SwipeView = null;
            SwipedItem = null;
        }

        /// <summary>For the host: the user tapped displayed item <paramref name="index"/> (0-based).</summary>
        public void RaiseItemTapped(int index)
        {
            ItemTapped?.Invoke(this, Fill(new ItemTappedEventArgs(), index));
        }

        public void RaiseItemHolding(int index)
        {
            ItemHolding?.Invoke(this, Fill(new ItemHoldingEventArgs(), index));
        }

        /// <summary>
        /// For the host: the user swiped item <paramref name="index"/>. Swiping right opens LeftSwipeTemplate, swiping
        /// left opens RightSwipeTemplate; the realized swipe view (item as BindingContext) is <see cref="SwipeView"/>.
        /// </summary>
        public View Swipe(int index, SwipeDirection direction)
        {
            if (!AllowSwiping)
            {
                return null;
            }
            ResetSwipe();
            var item = _items[index];
            var content = Load(direction == SwipeDirection.Right ? LeftSwipeTemplate : RightSwipeTemplate, item);
            SwipeView = content as View ?? (content as ViewCell)?.View;
            if (SwipeView != null)
            {
                SwipeView.BindingContext = item;
                OnChildAdded(SwipeView);
            }
            SwipedItem = item;
            return SwipeView;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (LayoutManager != null)
            {
                SetInheritedBindingContext(LayoutManager, BindingContext);
            }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null && !_loadedPosted)
            {
                _loadedPosted = true;
                HostLoop.Post(() => Loaded?.Invoke(this, new ListViewLoadedEventArgs()));
            }
        }

        private T Fill<T>(T args, int index) where T : ItemTappedEventArgs
        {
            args.ItemData = _items[index];
            args.ItemIndex = index;
            // The point is made up from the row index, not taken from a touch: X is always 0 and Y
            // is the middle of the row, so index 2 with ItemSize 40 gives (0, 100). Syncfusion
            // reports where the touch really was.
            args.Position = new Point(0, (index + 0.5) * ItemSize);
            return args;
        }

        private void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnCollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnCollectionChanged;
            }
            _dataSource.Source = newValue;
            Rebuild();
        }

        private void OnItemTemplateChanged()
        {
            foreach (var cell in _cells)
            {
                OnChildRemoved(cell);
            }
            _cells.Clear();
            _items.Clear();
            Rebuild();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!HostLoop.IsOnLoopThread)
            {
                HostLoop.Post(Rebuild);
                return;
            }
            Rebuild();
        }

        /// <summary>Brings the cells in step with the displayed items, keeping the cell of every item that stays.</summary>
        private void Rebuild()
        {
            // Every displayed item gets a realized cell, visible or not, unlike Syncfusion, which
            // virtualizes rows and creates and reuses views only for those on screen.
            var display = _dataSource.DisplayItems;
            var oldItems = new List<object>(_items);
            var oldCells = new List<Cell>(_cells);
            _items.Clear();
            _cells.Clear();
            foreach (var item in display)
            {
                int found = oldItems.FindIndex(o => Equals(o, item));
                Cell cell;
                if (found >= 0)
                {
                    cell = oldCells[found];
                    oldItems.RemoveAt(found);
                    oldCells.RemoveAt(found);
                }
                else
                {
                    cell = Realize(item);
                }
                _items.Add(item);
                _cells.Add(cell);
            }
            foreach (var cell in oldCells)
            {
                OnChildRemoved(cell);
            }
            if (SwipedItem != null && !_items.Contains(SwipedItem))
            {
                ResetSwipe();
            }
        }

        /// <summary>A cell from ItemTemplate with the item as BindingContext (a view is wrapped in a ViewCell).</summary>
        private Cell Realize(object item)
        {
            var content = Load(ItemTemplate, item);
            var cell = content as Cell ?? new ViewCell { View = content as View ?? new Label { Text = item?.ToString() } };
            cell.BindingContext = item;
            OnChildAdded(cell);
            return cell;
        }

        /// <summary>The template's content for the item (a DataTemplateSelector picks per item); null for an empty template.</summary>
        private object Load(DataTemplate template, object item)
        {
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, this);
            }
            return template != null && ((IDataTemplate)template).LoadTemplate != null ? template.CreateContent() : null;
        }
    }
}
