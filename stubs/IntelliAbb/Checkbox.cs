// Stand-in for IntelliAbb.Xamarin.Controls (Checkbox): a check box view; a tap toggles IsChecked.
using Xamarin.Forms;

namespace IntelliAbb.Xamarin.Controls
{
    public enum Shape
    {
        Circle,
        Rectangle
    }

    /// <summary>
    /// This stub draws nothing of its own and only flips IsChecked on a tap, unlike the library
    /// control, which draws the box with its outline, fill and check mark in the set colours and
    /// shape.
    /// </summary>
    public class Checkbox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(Checkbox), false, BindingMode.TwoWay);

        public static readonly BindableProperty OutlineColorProperty = BindableProperty.Create(nameof(OutlineColor), typeof(Color), typeof(Checkbox), Color.Default);

        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(Checkbox), Color.Default);

        public static readonly BindableProperty CheckColorProperty = BindableProperty.Create(nameof(CheckColor), typeof(Color), typeof(Checkbox), Color.Default);

        public static readonly BindableProperty ShapeProperty = BindableProperty.Create(nameof(Shape), typeof(Shape), typeof(Checkbox), Shape.Circle);

        public Checkbox()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => IsChecked = !IsChecked;
            GestureRecognizers.Add(tap);
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public Color OutlineColor
        {
            get => (Color)GetValue(OutlineColorProperty);
            set => SetValue(OutlineColorProperty, value);
        }

        public Color FillColor
        {
            get => (Color)GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }

        public Color CheckColor
        {
            get => (Color)GetValue(CheckColorProperty);
            set => SetValue(CheckColorProperty, value);
        }

        public Shape Shape
        {
            get => (Shape)GetValue(ShapeProperty);
            set => SetValue(ShapeProperty, value);
        }
    }
}
