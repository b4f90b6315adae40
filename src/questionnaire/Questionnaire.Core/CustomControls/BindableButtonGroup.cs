using System;
using System.Collections;
using Xamarin.Forms;

namespace Questionnaire.Core.CustomControls
{
    // A choice among a few items: one button per item, laid out vertically or horizontally (RadioOrientation).
    // Tapping a button selects its index (SelectedIndex, two-way bound); the selected button is coloured.
    public class BindableButtonGroup : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = Create(nameof(ItemsSource), typeof(IEnumerable), null, true);
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(BindableButtonGroup), -1, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((BindableButtonGroup)b).UpdateColors());
        public static readonly BindableProperty RadioOrientationProperty = Create(nameof(RadioOrientation), typeof(string), "Vertical", false);

        static readonly Color SelectedBackgroundColor = Color.FromHex("#b8e0b4");

        public BindableButtonGroup()
        {
            Spacing = 2;
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public string RadioOrientation { get => (string)GetValue(RadioOrientationProperty); set => SetValue(RadioOrientationProperty, value); }

        private static BindableProperty Create(string name, Type type, object defaultValue, bool rebuild)
        {
            return BindableProperty.Create(name, type, typeof(BindableButtonGroup), defaultValue,
                propertyChanged: (b, o, n) =>
                {
                    var group = (BindableButtonGroup)b;
                    if (rebuild)
                    {
                        group.BuildButtons();
                    }
                    group.UpdateColors();
                });
        }

        private void BuildButtons()
        {
            Children.Clear();
            if (ItemsSource == null)
            {
                return;
            }
            var index = 0;
            foreach (var item in ItemsSource)
            {
                var itemIndex = index++;
                var button = new Button { Text = item?.ToString() ?? string.Empty, Margin = new Thickness(0) };
                button.Clicked += (sender, e) =>
                {
                    if (IsEnabled)
                    {
                        SelectedIndex = itemIndex;
                    }
                };
                Children.Add(button);
            }
        }

        private void UpdateColors()
        {
            Orientation = string.Equals(RadioOrientation, "Horizontal", StringComparison.OrdinalIgnoreCase)
                ? StackOrientation.Horizontal
                : StackOrientation.Vertical;
            for (var i = 0; i < Children.Count; i++)
            {
                ((Button)Children[i]).BackgroundColor = i == SelectedIndex ? SelectedBackgroundColor : Color.Default;
            }
        }
    }
}
