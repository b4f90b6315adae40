/*
 * Every bindable property except SelectedIndex is made through Create. Its change callback first
 * rebuilds the buttons when the property shapes them (ItemsSource, MinimumWidth) and then
 * recolours. SelectedIndex's own callback only recolours. BuildButtons makes one Button per item,
 * with a click handler that writes its index to SelectedIndex; that pushes the choice to the bound
 * source and triggers UpdateColors. UpdateColors also applies RadioOrientation, so properties can
 * arrive in any order: each change ends in a full recolour of whatever buttons exist.
 */
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Questionnaire.Core.CustomControls
{
    // The radio answer of a question: one button per choice, laid out vertically or horizontally (RadioOrientation).
    // Tapping a button selects its index (SelectedIndex, two-way bound to RadioButtonSelection/ConfirmAnswerSelIndex).
    // The selected button is coloured by what its index means: an index in UnansweredItemsDelimited ("0|..")
    // uses UnansweredSelectedBackgroundColor, one in FailedItemsDelimited (the question's FailedValue) uses
    // FailedItemSelectedBackgroundColor, any other SelectedBackgroundColor.
    public class BindableButtonGroup : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = Create(nameof(ItemsSource), typeof(IEnumerable), null, true);
        /// <summary>
        /// The default -1 means nothing is selected. The binding is TwoWay by default, so a tap
        /// reaches the view model without the XAML asking for it.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(BindableButtonGroup), -1, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((BindableButtonGroup)b).UpdateColors());
        /// <summary>
        /// Any value other than "Horizontal" (case ignored), including null, lays the buttons out
        /// vertically.
        /// </summary>
        public static readonly BindableProperty RadioOrientationProperty = Create(nameof(RadioOrientation), typeof(string), "Vertical", false);
        /// <summary>
        /// Both delimited properties hold choice indices separated by '|', for example "0|3".
        /// </summary>
        public static readonly BindableProperty FailedItemsDelimitedProperty = Create(nameof(FailedItemsDelimited), typeof(string), null, false);
        public static readonly BindableProperty UnansweredItemsDelimitedProperty = Create(nameof(UnansweredItemsDelimited), typeof(string), null, false);
        public static readonly BindableProperty SelectedBackgroundColorProperty = Create(nameof(SelectedBackgroundColor), typeof(Color), Color.FromHex("#b8e0b4"), false);
        public static readonly BindableProperty UnselectedBackgroundColorProperty = Create(nameof(UnselectedBackgroundColor), typeof(Color), Color.Silver, false);
        public static readonly BindableProperty FailedItemSelectedBackgroundColorProperty = Create(nameof(FailedItemSelectedBackgroundColor), typeof(Color), Color.FromHex("#ffb7bf"), false);
        public static readonly BindableProperty UnansweredSelectedBackgroundColorProperty = Create(nameof(UnansweredSelectedBackgroundColor), typeof(Color), Color.FromHex("#ffdf75"), false);
        public static readonly BindableProperty SelectedLabelColorProperty = Create(nameof(SelectedLabelColor), typeof(Color), Color.Black, false);
        public static readonly BindableProperty UnselectedLabelColorProperty = Create(nameof(UnselectedLabelColor), typeof(Color), Color.Black, false);
        /// <summary>
        /// -1 leaves button widths to the layout. Width is applied when buttons are built, so a
        /// change to it rebuilds them.
        /// </summary>
        public static readonly BindableProperty MinimumWidthProperty = Create(nameof(MinimumWidth), typeof(double), -1d, true);

        public BindableButtonGroup()
        {
            Spacing = 2;
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public string RadioOrientation { get => (string)GetValue(RadioOrientationProperty); set => SetValue(RadioOrientationProperty, value); }
        public string FailedItemsDelimited { get => (string)GetValue(FailedItemsDelimitedProperty); set => SetValue(FailedItemsDelimitedProperty, value); }
        public string UnansweredItemsDelimited { get => (string)GetValue(UnansweredItemsDelimitedProperty); set => SetValue(UnansweredItemsDelimitedProperty, value); }
        public Color SelectedBackgroundColor { get => (Color)GetValue(SelectedBackgroundColorProperty); set => SetValue(SelectedBackgroundColorProperty, value); }
        public Color UnselectedBackgroundColor { get => (Color)GetValue(UnselectedBackgroundColorProperty); set => SetValue(UnselectedBackgroundColorProperty, value); }
        public Color FailedItemSelectedBackgroundColor { get => (Color)GetValue(FailedItemSelectedBackgroundColorProperty); set => SetValue(FailedItemSelectedBackgroundColorProperty, value); }
        public Color UnansweredSelectedBackgroundColor { get => (Color)GetValue(UnansweredSelectedBackgroundColorProperty); set => SetValue(UnansweredSelectedBackgroundColorProperty, value); }
        public Color SelectedLabelColor { get => (Color)GetValue(SelectedLabelColorProperty); set => SetValue(SelectedLabelColorProperty, value); }
        public Color UnselectedLabelColor { get => (Color)GetValue(UnselectedLabelColorProperty); set => SetValue(UnselectedLabelColorProperty, value); }
        public double MinimumWidth { get => (double)GetValue(MinimumWidthProperty); set => SetValue(MinimumWidthProperty, value); }

        /// <summary>
        /// rebuild marks the properties whose change must recreate the buttons. Recolouring follows
        /// in every case, because new buttons carry no colours yet.
        /// </summary>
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
            // Clearing first drops the old buttons together with their click handlers; a null
            // ItemsSource leaves the group empty.
            Children.Clear();
            if (ItemsSource == null)
            {
                return;
            }
            var index = 0;
            foreach (var item in ItemsSource)
            {
                // index is shared by all iterations, so each handler captures its own copy;
                // capturing index itself would give every button the final count.
                var itemIndex = index++;
                // A null item gets an empty label but still takes an index, so button positions
                // stay aligned with item positions.
                var button = new Button { Text = item?.ToString() ?? string.Empty, Margin = new Thickness(0) };
                if (MinimumWidth > 0)
                {
                    button.MinimumWidthRequest = MinimumWidth;
                    button.WidthRequest = MinimumWidth;
                }
                button.Clicked += (sender, e) =>
                {
                    // A disabled group ignores taps, leaving SelectedIndex and the bound answer as
                    // they were.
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
            // An index outside the buttons, such as -1 or one left over from an earlier
            // ItemsSource, leaves every button unselected.
            for (var i = 0; i < Children.Count; i++)
            {
                var button = (Button)Children[i];
                var selected = i == SelectedIndex;
                button.TextColor = selected ? SelectedLabelColor : UnselectedLabelColor;
                // Unanswered is checked before failed. With UnansweredItemsDelimited "0" and
                // FailedItemsDelimited "0|2", selecting 0 gives the unanswered colour, 2 gives the
                // failed colour and 1 gives SelectedBackgroundColor.
                button.BackgroundColor = !selected ? UnselectedBackgroundColor
                    : Contains(UnansweredItemsDelimited, i) ? UnansweredSelectedBackgroundColor
                    : Contains(FailedItemsDelimited, i) ? FailedItemSelectedBackgroundColor
                    : SelectedBackgroundColor;
            }
        }

        private static bool Contains(string delimited, int index)
        {
            // Each part is trimmed and compared as text, so " 2 | 3" matches 2 and 3, while a part
            // such as "02" does not match 2. Null or empty never matches.
            return !string.IsNullOrEmpty(delimited) && delimited.Split('|').Any(part => part.Trim() == index.ToString());
        }
    }
}
