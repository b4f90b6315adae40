// Stand-in for the smaller Syncfusion controls: SfTabView/SfTabItem, SfCircularProgressBar, SfCheckBox, SfPicker.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    public class SfTabItem : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SfTabItem), null);
        public static readonly BindableProperty TitleFontSizeProperty = BindableProperty.Create(nameof(TitleFontSize), typeof(double), typeof(SfTabItem), 14d);

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        public double TitleFontSize { get => (double)GetValue(TitleFontSizeProperty); set => SetValue(TitleFontSizeProperty, value); }
    }

    /// <summary>Tabs: a header row of buttons (one per item title; tapping one selects it) over the selected item.</summary>
    public class SfTabView : View
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0, BindingMode.TwoWay);
        public static readonly BindableProperty VisibleHeaderCountProperty = BindableProperty.Create(nameof(VisibleHeaderCount), typeof(int), typeof(SfTabView), -1);

        private readonly StackLayout _header = new StackLayout { Orientation = StackOrientation.Horizontal };

        public SfTabView()
        {
            Items.CollectionChanged += (s, e) => OnItemsChanged(e.OldItems, e.NewItems);
            OnChildAdded(_header);
        }

        public ObservableCollection<SfTabItem> Items { get; } = new ObservableCollection<SfTabItem>();

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        public int VisibleHeaderCount { get => (int)GetValue(VisibleHeaderCountProperty); set => SetValue(VisibleHeaderCountProperty, value); }

        public SfTabItem SelectedItem => SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null;

        public override IReadOnlyList<Element> LogicalChildren => SelectedItem == null ? One(_header) : new Element[] { _header, SelectedItem };

        internal override IEnumerable<Element> OtherChildren => Items.Where(i => i != SelectedItem);

        private void OnItemsChanged(IList oldItems, IList newItems)
        {
            foreach (SfTabItem item in oldItems ?? new object[0])
            {
                OnChildRemoved(item);
            }
            foreach (SfTabItem item in newItems ?? new object[0])
            {
                OnChildAdded(item);
            }
            _header.Children.Clear();
            for (int i = 0; i < Items.Count; i++)
            {
                int index = i;
                var tab = new Button { Text = Items[i].Title, FontSize = Items[i].TitleFontSize };
                tab.Clicked += (s, e) => SelectedIndex = index;
                _header.Children.Add(tab);
            }
        }
    }
}

namespace Syncfusion.XForms.ProgressBar
{
    public abstract class ProgressBarBase : View
    {
        public static readonly BindableProperty IsIndeterminateProperty = BindableProperty.Create(nameof(IsIndeterminate), typeof(bool), typeof(ProgressBarBase), false);
        public static readonly BindableProperty TrackColorProperty = BindableProperty.Create(nameof(TrackColor), typeof(Color), typeof(ProgressBarBase), Color.Default);
        public static readonly BindableProperty ProgressColorProperty = BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(ProgressBarBase), Color.Default);

        public bool IsIndeterminate { get => (bool)GetValue(IsIndeterminateProperty); set => SetValue(IsIndeterminateProperty, value); }

        public Color TrackColor { get => (Color)GetValue(TrackColorProperty); set => SetValue(TrackColorProperty, value); }

        public Color ProgressColor { get => (Color)GetValue(ProgressColorProperty); set => SetValue(ProgressColorProperty, value); }
    }

    public class SfCircularProgressBar : ProgressBarBase
    {
        public static readonly BindableProperty IndicatorOuterRadiusProperty = BindableProperty.Create(nameof(IndicatorOuterRadius), typeof(double), typeof(SfCircularProgressBar), 1d);
        public static readonly BindableProperty IndicatorInnerRadiusProperty = BindableProperty.Create(nameof(IndicatorInnerRadius), typeof(double), typeof(SfCircularProgressBar), 0.75d);
        public static readonly BindableProperty ShowProgressValueProperty = BindableProperty.Create(nameof(ShowProgressValue), typeof(bool), typeof(SfCircularProgressBar), true);

        public double IndicatorOuterRadius { get => (double)GetValue(IndicatorOuterRadiusProperty); set => SetValue(IndicatorOuterRadiusProperty, value); }

        public double IndicatorInnerRadius { get => (double)GetValue(IndicatorInnerRadiusProperty); set => SetValue(IndicatorInnerRadiusProperty, value); }

        public bool ShowProgressValue { get => (bool)GetValue(ShowProgressValueProperty); set => SetValue(ShowProgressValueProperty, value); }
    }
}

namespace Syncfusion.XForms.Buttons
{
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(bool? isChecked)
        {
            IsChecked = isChecked;
        }

        public bool? IsChecked { get; }
    }

    public class SfCheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(SfCheckBox), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfCheckBox)b).StateChanged?.Invoke(b, new StateChangedEventArgs((bool?)n)));
        public static readonly BindableProperty CheckedColorProperty = BindableProperty.Create(nameof(CheckedColor), typeof(Color), typeof(SfCheckBox), Color.Default);
        public static readonly BindableProperty UncheckedColorProperty = BindableProperty.Create(nameof(UncheckedColor), typeof(Color), typeof(SfCheckBox), Color.Default);

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        public Color CheckedColor { get => (Color)GetValue(CheckedColorProperty); set => SetValue(CheckedColorProperty, value); }

        public Color UncheckedColor { get => (Color)GetValue(UncheckedColorProperty); set => SetValue(UncheckedColorProperty, value); }

        /// <summary>For the host: the user tapped the box (it toggles, unless disabled).</summary>
        public void SendTapped()
        {
            if (IsEnabled)
            {
                IsChecked = IsChecked != true;
            }
        }
    }
}

namespace Syncfusion.SfPicker.XForms
{
    public enum PickerMode
    {
        Default,
        Dialog
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }

        public object NewValue { get; }
    }

    public class ColumnLoadedEventArgs : EventArgs
    {
        public int Column { get; internal set; }

        public double ColumnWidth { get; set; }
    }

    /// <summary>A picker of one or more columns (ItemsSource is a list of values, or a list of columns of values).</summary>
    public class SfPicker : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfPicker), null);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfPicker), null, BindingMode.TwoWay);
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPicker), false,
            propertyChanged: (b, o, n) => { if ((bool)n) ((SfPicker)b).LoadColumns(); });
        public static readonly BindableProperty PickerModeProperty = BindableProperty.Create(nameof(PickerMode), typeof(PickerMode), typeof(SfPicker), PickerMode.Default);
        public static readonly BindableProperty PickerHeightProperty = BindableProperty.Create(nameof(PickerHeight), typeof(double), typeof(SfPicker), 0d);
        public static readonly BindableProperty PickerWidthProperty = BindableProperty.Create(nameof(PickerWidth), typeof(double), typeof(SfPicker), 0d);
        public static readonly BindableProperty ColumnHeaderHeightProperty = BindableProperty.Create(nameof(ColumnHeaderHeight), typeof(double), typeof(SfPicker), 0d);

        public event EventHandler<SelectionChangedEventArgs> OkButtonClicked;

        public event EventHandler<ColumnLoadedEventArgs> OnColumnLoaded;

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

        public PickerMode PickerMode { get => (PickerMode)GetValue(PickerModeProperty); set => SetValue(PickerModeProperty, value); }

        public double PickerHeight { get => (double)GetValue(PickerHeightProperty); set => SetValue(PickerHeightProperty, value); }

        public double PickerWidth { get => (double)GetValue(PickerWidthProperty); set => SetValue(PickerWidthProperty, value); }

        public double ColumnHeaderHeight { get => (double)GetValue(ColumnHeaderHeightProperty); set => SetValue(ColumnHeaderHeightProperty, value); }

        /// <summary>For the host: the dialog's OK button (raises OkButtonClicked with SelectedItem, then closes).</summary>
        public void SendOkClicked()
        {
            OkButtonClicked?.Invoke(this, new SelectionChangedEventArgs(SelectedItem, SelectedItem));
            IsOpen = false;
        }

        private void LoadColumns()
        {
            var columns = ItemsSource as IList;
            bool nested = columns != null && columns.Count > 0 && columns.Cast<object>().All(c => c is IEnumerable && !(c is string));
            int count = nested ? columns.Count : 1;
            for (int i = 0; i < count; i++)
            {
                OnColumnLoaded?.Invoke(this, new ColumnLoadedEventArgs { Column = i });
            }
        }
    }
}
