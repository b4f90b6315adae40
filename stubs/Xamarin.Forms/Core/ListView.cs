// Stand-in for Xamarin.Forms.Core lists and templates (ItemsView, ListView, Cell/ViewCell, DataTemplate/DataTemplateSelector, MenuItem/ToolbarItem).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
    public interface IDataTemplate
    {
        Func<object> LoadTemplate { get; set; }
    }
}

namespace Xamarin.Forms
{
    public class DataTemplate : IDataTemplate
    {
        public DataTemplate()
        {
        }

        public DataTemplate(Type type) : this(() => Activator.CreateInstance(type))
        {
        }

        public DataTemplate(Func<object> loadTemplate)
        {
            LoadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate));
        }

        public IDictionary<BindableProperty, BindingBase> Bindings { get; } = new Dictionary<BindableProperty, BindingBase>();
        public IDictionary<BindableProperty, object> Values { get; } = new Dictionary<BindableProperty, object>();
        Func<object> IDataTemplate.LoadTemplate { get => LoadTemplate; set => LoadTemplate = value; }
        internal Func<object> LoadTemplate { get; set; }

        public void SetBinding(BindableProperty property, BindingBase binding)
        {
            Values.Remove(property);
            Bindings[property] = binding;
        }

        public void SetValue(BindableProperty property, object value)
        {
            Bindings.Remove(property);
            Values[property] = value;
        }

        /// <summary>A new instance of the template's content, with the template's values and bindings set on it.</summary>
        public object CreateContent()
        {
            if (LoadTemplate == null)
            {
                throw new InvalidOperationException("LoadTemplate should not be null");
            }
            var content = LoadTemplate();
            if (content is BindableObject bindable)
            {
                foreach (var pair in Values)
                {
                    bindable.SetValue(pair.Key, pair.Value);
                }
                foreach (var pair in Bindings)
                {
                    bindable.SetBinding(pair.Key, pair.Value);
                }
            }
            return content;
        }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var template = OnSelectTemplate(item, container);
            if (template is DataTemplateSelector)
            {
                throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector");
            }
            return template;
        }

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public abstract class ItemsView<TVisual> : View where TVisual : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).OnItemTemplateChanged());

        internal ItemsView()
        {
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        internal abstract void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue);
        internal abstract void OnItemTemplateChanged();
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex = -1)
        {
            Group = group;
            Item = item;
            ItemIndex = itemIndex;
        }

        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    /// <summary>Realizes one cell per item of ItemsSource (following INotifyCollectionChanged); the host reads RealizedCells and taps with RaiseItemTapped.</summary>
    public class ListView : ItemsView<Cell>
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource);
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single);
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        private readonly List<Cell> _cells = new List<Cell>();
        private readonly List<object> _items = new List<object>();

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }

        /// <summary>For the host: one realized cell per item, in order.</summary>
        public IReadOnlyList<Cell> RealizedCells => _cells;

        /// <summary>The item the last ScrollTo brought into view.</summary>
        public object ScrolledToItem { get; private set; }

        public override IReadOnlyList<Element> LogicalChildren => _cells;

        /// <summary>
        /// Only the item is recorded here; position and animated are ignored. Xamarin.Forms instead
        /// asks the platform renderer to scroll the row into view.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool animated) => ScrolledToItem = item;

        /// <summary>For the host: the user tapped item <paramref name="index"/> (selects it when selection is on, then raises ItemTapped).</summary>
        public void RaiseItemTapped(int index)
        {
            var cell = _cells[index];
            var item = _items[index];
            if (!cell.IsEnabled)
            {
                return;
            }
            if (SelectionMode != ListViewSelectionMode.None)
            {
                SelectedItem = item;
            }
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, index));
        }

        internal override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnCollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnCollectionChanged;
            }
            Rebuild();
        }

        internal override void OnItemTemplateChanged() => Rebuild();

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!HostLoop.IsOnLoopThread)
            {
                HostLoop.Post(Rebuild);
            }
            else if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0 && e.NewStartingIndex <= _items.Count)
            {
                var index = e.NewStartingIndex;
                foreach (var item in e.NewItems)
                {
                    Insert(index++, item);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex >= 0 && e.OldStartingIndex + e.OldItems.Count <= _items.Count)
            {
                for (var i = 0; i < e.OldItems.Count; i++)
                {
                    RemoveAt(e.OldStartingIndex);
                }
            }
            else
            {
                Rebuild();
            }
        }

        private void Rebuild()
        {
            while (_cells.Count > 0)
            {
                RemoveAt(_cells.Count - 1);
            }
            foreach (var item in ItemsSource?.Cast<object>().ToList() ?? new List<object>())
            {
                Insert(_items.Count, item);
            }
        }

        private void Insert(int index, object item)
        {
            var content = ItemTemplate?.CreateContent();
            // Without an ItemTemplate, the item becomes a ViewCell holding a Label with the item's
            // ToString text. Xamarin.Forms makes a TextCell with that text instead. Template
            // content that is a View is also wrapped in a ViewCell here, while Xamarin.Forms
            // expects the template to produce a Cell.
            var cell = content as Cell ?? new ViewCell { View = content as View ?? new Label { Text = item?.ToString() } };
            cell.BindingContext = item;
            _items.Insert(index, item);
            _cells.Insert(index, cell);
            OnChildAdded(cell);
        }

        private void RemoveAt(int index)
        {
            var cell = _cells[index];
            _cells.RemoveAt(index);
            _items.RemoveAt(index);
            OnChildRemoved(cell);
        }
    }

    public abstract class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);
        private readonly OwnedCollection<MenuItem> _contextActions;

        protected Cell()
        {
            _contextActions = new OwnedCollection<MenuItem>(OnChildAdded, OnChildRemoved);
        }

        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }

        /// <summary>The menu a long press shows (the host's "hold"); MenuItem.Activate runs an entry.</summary>
        public IList<MenuItem> ContextActions => _contextActions;
        internal override IEnumerable<Element> OtherChildren => _contextActions;
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        private View _view;

        public View View
        {
            get => _view;
            set
            {
                if (_view != value)
                {
                    var old = _view;
                    _view = value;
                    Swap(old, value);
                    OnPropertyChanged();
                }
            }
        }

        public override IReadOnlyList<Element> LogicalChildren => One(_view);
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem), null);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(MenuItem), true);

        public event EventHandler Clicked;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty) && (Command == null || Command.CanExecute(CommandParameter)); set => SetValue(IsEnabledProperty, value); }

        /// <summary>For the host: the user chose this menu or toolbar item (Command, then Clicked).</summary>
        public void Activate()
        {
            if (IsEnabled)
            {
                Command?.Execute(CommandParameter);
                Clicked?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class ToolbarItem : MenuItem
    {
    }
}
