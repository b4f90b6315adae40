/*
 * A StackLayout whose child content comes from its compiled XAML, exposing a bindable
 * ExternalListView so a list view can be handed in by binding.
 */
using Questionnaire.Core.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoButtons : StackLayout
    {
        /// <summary>
        /// Registered as "ExternalListView" so bindings reach the wrapper below; starts null and
        /// flows one way from source.
        /// </summary>
        public static readonly BindableProperty ListViewProperty = BindableProperty.Create(propertyName: "ExternalListView", returnType: typeof(ExtendedListView), declaringType: typeof(PhotoButtons), defaultValue: default(string), defaultBindingMode: BindingMode.OneWay);
        public ExtendedListView ExternalListView
        {
            get { return (ExtendedListView)GetValue(ListViewProperty); }
            set { SetValue(ListViewProperty, value); }
        }

        public PhotoButtons()
        {
            // Builds the XAML-declared children.
            InitializeComponent();
        }
    }
}
