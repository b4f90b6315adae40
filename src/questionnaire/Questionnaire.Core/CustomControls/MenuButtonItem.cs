using Xamarin.Forms;

namespace Questionnaire.Core.CustomControls
{
    // An entry of the pop-up menus (Helpers.CreatePopupButton): a flat button whose text can be aligned like a label's.
    public class MenuButtonItem : Button
    {
        public static readonly BindableProperty HorizontalContentAlignmentProperty =
            BindableProperty.Create(nameof(HorizontalContentAlignment), typeof(TextAlignment), typeof(MenuButtonItem), TextAlignment.Center);

        public TextAlignment HorizontalContentAlignment
        {
            get => (TextAlignment)GetValue(HorizontalContentAlignmentProperty);
            set => SetValue(HorizontalContentAlignmentProperty, value);
        }
    }
}
