using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    public partial class CustomDataTemplate : ResourceDictionary
    {
        public CustomDataTemplate()
        {
            LoadDataTemplate();
        }

        private object FindResource(string key)
        {
            if (TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private ViewCell CreateQuestionViewCell()
        {
            var headerLabel = new Label();
            headerLabel.SetBinding(Label.TextProperty, "SectionHeader");
            headerLabel.Style = (Style)FindResource("HeaderLabelStyle");

            var headerLayout = new StackLayout();
            headerLayout.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
            headerLayout.Style = (Style)FindResource("QuestionHeaderStyle");
            headerLayout.Children.Add(headerLabel);

            var questionGrid = new Grid
            {
                Style = (Style)FindResource("NoPaddingCellGridStyle")
            };
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var questionLabel = new Label();
            Grid.SetColumn(questionLabel, 0);
            questionLabel.SetBinding(Label.TextProperty, "Question");
            questionLabel.FontAttributes = FontAttributes.Bold;
            questionGrid.Children.Add(questionLabel);

            var canvasButton = new Button();
            Grid.SetColumn(canvasButton, 1);
            canvasButton.SetBinding(Button.ImageProperty, "CanvasImageFile");
            canvasButton.HeightRequest = 26;
            canvasButton.WidthRequest = 40;
            canvasButton.SetBinding(Button.CommandProperty,
                new Binding("BindingContext.GotoCanvasCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ListView))));
            canvasButton.SetBinding(Button.CommandParameterProperty, ".");
            questionGrid.Children.Add(canvasButton);

            var requiredButton = new Button();
            Grid.SetColumn(requiredButton, 2);
            requiredButton.SetBinding(Button.ImageProperty,
                new Binding("Incomplete", converter: (IValueConverter)FindResource("RequiredControlIconConverter")));
            requiredButton.Style = (Style)FindResource("ButtonImageStyle");
            requiredButton.HeightRequest = 26;
            requiredButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");
            questionGrid.Children.Add(requiredButton);

            var contentLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };
            contentLayout.Children.Add(headerLayout);
            contentLayout.Children.Add(questionGrid);

            var outerLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill
            };
            outerLayout.Children.Add(contentLayout);

            var cellGrid = new Grid
            {
                Style = (Style)FindResource("CellGridStyle"),
                BackgroundColor = Color.White
            };
            cellGrid.Children.Add(outerLayout);

            var frame = new Frame
            {
                Style = (Style)FindResource("ItemFrameStyle")
            };
            frame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
            frame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");
            frame.Content = cellGrid;

            return new ViewCell
            {
                View = frame
            };
        }
    }
}
