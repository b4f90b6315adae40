// Stand-in for Syncfusion.SfPicker.XForms (SfPicker): a column picker in a dialog; the console host sets its columns and presses OK.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    public enum PickerMode
    {
        Default,
        Dialog
    }

    public class SelectionChangedEventArgs : EventArgs
    {
    }

    public class ColumnLoadedEventArgs : EventArgs
    {
        public int Column { get; internal set; }

        public double ColumnWidth { get; set; }
    }

    public class SfPicker : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfPicker), null);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfPicker), null, BindingMode.TwoWay);
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPicker), false);

        public event EventHandler<SelectionChangedEventArgs> OkButtonClicked;

        public event EventHandler<ColumnLoadedEventArgs> OnColumnLoaded;

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

        public double ColumnHeaderHeight { get; set; }

        public double PickerHeight { get; set; }

        public double PickerWidth { get; set; }

        public PickerMode PickerMode { get; set; }

        /// <summary>For the host: the columns' entries, when the picker has several columns.</summary>
        public IList Columns => ItemsSource as IList;

        /// <summary>For the host: the user turns each column to the entry shown as the matching word; false when one has no such entry.</summary>
        public bool Select(string[] words)
        {
            var columns = Columns?.Cast<object>().Select(c => ((IEnumerable)c).Cast<object>().ToList()).ToList();
            if (columns == null || columns.Count != words.Length)
            {
                return false;
            }
            var selected = new ObservableCollection<object>();
            for (int i = 0; i < words.Length; i++)
            {
                var entry = columns[i].FirstOrDefault(e => string.Equals(e?.ToString(), words[i], StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                {
                    return false;
                }
                OnColumnLoaded?.Invoke(this, new ColumnLoadedEventArgs { Column = i });
                selected.Add(entry);
            }
            SelectedItem = selected;
            return true;
        }

        /// <summary>For the host: the user pressed the dialog's OK button.</summary>
        public void PressOk()
        {
            OkButtonClicked?.Invoke(this, new SelectionChangedEventArgs());
            IsOpen = false;
        }
    }
}
