using Questionnaire.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {
        public QuestionInteractivePage()
        {
            InitializeComponent();

            MakeDataTemplate();
        }

        void MakeDataTemplate()
        {
            MainListView.ItemTemplate = new DataTemplate(() =>
            {
                var failedGrid = new Grid {
                    Style = (Style)FindResource ("SwipeCellGridStyle"),
                };
                failedGrid.SetBinding (VisualElement.BackgroundColorProperty,
                    new Binding ("InspectionFailed",
                        converter: (IValueConverter)FindResource ("FailedBGColorConverter")));

                var failedButton = new Button {
                    Text = "Failed Inspection",
                    Style = (Style)FindResource ("SwipeButtonTextStyle"),
                };
                failedButton.SetBinding (Button.TextColorProperty,
                    new Binding ("InspectionFailed",
                        converter: (IValueConverter)FindResource ("FailedTextColorConverter")));
                failedButton.SetBinding (Button.CommandProperty,
                    new Binding ("BindingContext.FailedInspectionCommand", source: MainListView));
                failedButton.SetBinding (Button.CommandParameterProperty, new Binding ("."));

                failedGrid.Children.Add (failedButton);

                return
                    new StackLayout
                {
                    Style = (Style)FindResource ("SwipeStackLayoutStyle"),
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Center,
                    Children = {
                        new Grid {
                            Style = (Style)FindResource ("SwipeCellGridStyle"),
                            Children = {
                                failedGrid
                            }}}};
            });
        }

        object FindResource (string key)
        {
            if (Resources.TryGetValue (key, out var value))
                return value;
            return Application.Current.Resources [key];
        }
    }
}
