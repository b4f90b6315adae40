// Stand-in for Syncfusion.SfComboBox.XForms (SfComboBox): a drop-down the console host prints and selects in by index or text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class SfComboBox : View
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox), null,
            propertyChanged: (b, o, n) => ((SfComboBox)b).UpdateText());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfComboBox)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty DisplayMemberPathProperty = BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfComboBox), null,
            propertyChanged: (b, o, n) => ((SfComboBox)b).UpdateText());
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfComboBox), null, BindingMode.TwoWay);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfComboBox), Color.Default);
        public static readonly BindableProperty TextSizeProperty = BindableProperty.Create(nameof(TextSize), typeof(double), typeof(SfComboBox), 14d);

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }

        /// <summary>XAML fills the source through this property element.</summary>
        public IEnumerable ComboBoxSource { get => DataSource; set => DataSource = value; }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

        public double TextSize { get => (double)GetValue(TextSizeProperty); set => SetValue(TextSizeProperty, value); }

        /// <summary>For the host: the drop-down's entries as shown.</summary>
        public IReadOnlyList<string> DisplayTexts => Items.Select(DisplayText).ToList();

        /// <summary>For the host: selects by position in the drop-down (-1 clears).</summary>
        public int SelectedIndex
        {
            get => Items.IndexOf(SelectedItem);
            set => SelectedItem = value >= 0 && value < Items.Count ? Items[value] : null;
        }

        /// <summary>For the host: the user picked the entry shown as <paramref name="text"/>; false when there is none.</summary>
        public bool SelectText(string text)
        {
            int index = DisplayTexts.ToList().IndexOf(text);
            if (index < 0)
            {
                return false;
            }
            SelectedIndex = index;
            return true;
        }

        private List<object> Items => DataSource?.Cast<object>().ToList() ?? new List<object>();

        private string DisplayText(object item)
        {
            var path = DisplayMemberPath;
            if (item == null || string.IsNullOrEmpty(path))
            {
                return item?.ToString();
            }
            return item.GetType().GetProperty(path)?.GetValue(item)?.ToString();
        }

        private void OnSelectedItemChanged(object value)
        {
            UpdateText();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(value));
        }

        private void UpdateText()
        {
            Text = DisplayText(SelectedItem);
        }
    }
}
