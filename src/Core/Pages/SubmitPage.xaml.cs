using Questionnaire.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    [QueryProperty(nameof(QuestionnaireId), nameof(QuestionnaireId))]
    [QueryProperty(nameof(ProjectID), nameof(ProjectID))]
    [QueryProperty(nameof(LocalQuestionnaireId), nameof(LocalQuestionnaireId))]
    [QueryProperty(nameof(CanContinue), nameof(CanContinue))]
    [QueryProperty(nameof(ParentType), nameof(ParentType))]
    [QueryProperty(nameof(ParentId), nameof(ParentId))]
    public partial class SubmitPage : BasePage<SubmitViewModel>
    {
        #region Constructors

        public SubmitPage()
        {
            InitializeComponent();
            MainListView.ItemTemplate = CreateItemTemplate();
        }

        #endregion

        #region Item template

        private DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var sectionHeaderLabel = new Label
                {
                    Style = FindStyle("HeaderLabelStyle")
                };
                sectionHeaderLabel.SetBinding(Label.TextProperty, "SectionHeader");

                var sectionHeaderLayout = new StackLayout
                {
                    Style = FindStyle("QuestionHeaderStyle")
                };
                sectionHeaderLayout.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
                sectionHeaderLayout.Children.Add(sectionHeaderLabel);

                var questionLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold
                };
                questionLabel.SetBinding(Label.TextProperty, "Question");

                var answerLabel = new Label
                {
                    Margin = new Thickness(15, 0, 0, 0)
                };
                answerLabel.SetBinding(Label.TextProperty, "TextValue");

                var answerLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                answerLayout.Children.Add(questionLabel);
                answerLayout.Children.Add(answerLabel);

                var contentLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Fill
                };
                contentLayout.Children.Add(sectionHeaderLayout);
                contentLayout.Children.Add(answerLayout);

                var cellGrid = new Grid
                {
                    Style = FindStyle("CellGridStyle")
                };
                cellGrid.Children.Add(contentLayout);

                var itemFrame = new Frame
                {
                    Style = FindStyle("ItemFrameStyle"),
                    Content = cellGrid
                };

                return new ViewCell
                {
                    View = itemFrame
                };
            });
        }

        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;

            return null;
        }

        #endregion
    }
}
