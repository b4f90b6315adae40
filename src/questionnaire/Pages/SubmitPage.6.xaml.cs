using Xamarin.Forms;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using Questionnaire.Core.Behaviors;
using Syncfusion.XForms.ProgressBar;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.Converters;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubmitPage : BasePage<SubmitViewModel>
    {
        public SubmitPage()
        {
			InitializeComponent();
			
		}

        private ViewCell CreateCustomQuestionCell()
        {
            var listView = this.FindByName<object>("MainListView");

            var headerLabel = new Label { Style = (Style)FindResource("HeaderLabelStyle") };
            headerLabel.SetBinding(Label.TextProperty, "SectionHeader");

            var headerLayout = new StackLayout { Style = (Style)FindResource("QuestionHeaderStyle") };
            headerLayout.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
            headerLayout.Children.Add(headerLabel);

            var questionTap = new TapGestureRecognizer();
            questionTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.QuestionLabelCommand", source: listView));
            questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            var questionLabel = new Label
            {
                Text = "Enter your custom question",
                FontAttributes = FontAttributes.Bold
            };
            questionLabel.GestureRecognizers.Add(questionTap);

            var requiredIcon = new ImageButton
            {
                Margin = new Thickness(30, 0, 0, 0),
                Style = (Style)FindResource("ButtonIconStyle"),
                HeightRequest = 24
            };
            Grid.SetColumn(requiredIcon, 5);
            requiredIcon.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete", converter: (IValueConverter)FindResource("RequiredControlIconConverter")));
            requiredIcon.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");

            var questionLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            questionLayout.Children.Add(questionLabel);
            questionLayout.Children.Add(requiredIcon);

            var questionEntry = new Entry { MaxLength = 1000 };
            questionEntry.SetBinding(Entry.TextProperty, new Binding("QuestionText", BindingMode.TwoWay));
            questionEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsControlEnabled", source: listView));
            questionEntry.Behaviors.Add(CreateUnfocusedBehavior(listView));

            var answerEntry = new Entry { MaxLength = 1000 };
            answerEntry.SetBinding(Entry.TextProperty, new Binding("TextValue", BindingMode.TwoWay));
            answerEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsControlEnabled", source: listView));
            answerEntry.Behaviors.Add(CreateUnfocusedBehavior(listView));

            var expandedLayout = new StackLayout();
            expandedLayout.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");
            expandedLayout.Children.Add(questionEntry);
            expandedLayout.Children.Add(answerEntry);

            var contentLayout = new StackLayout { VerticalOptions = LayoutOptions.Fill };
            contentLayout.Children.Add(headerLayout);
            contentLayout.Children.Add(questionLayout);
            contentLayout.Children.Add(expandedLayout);

            var cellGrid = new Grid
            {
                Style = (Style)FindResource("CellGridStyle"),
                BackgroundColor = Color.White
            };
            cellGrid.Children.Add(contentLayout);

            var itemFrame = new Frame
            {
                Style = (Style)FindResource("ItemFrameStyle"),
                Content = cellGrid
            };
            itemFrame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
            itemFrame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");

            return new ViewCell { View = itemFrame };
        }

        private EventToCommandBehavior CreateUnfocusedBehavior(object listView)
        {
            var behavior = new EventToCommandBehavior();
            behavior.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
            behavior.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
            behavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: listView));
            behavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
            return behavior;
        }

        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
