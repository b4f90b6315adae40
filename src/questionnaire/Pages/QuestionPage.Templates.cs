using Questionnaire.Core.CustomControls;
using Questionnaire.Core.Models;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    // The list shows the view model's questions, each with the CustomDataTemplate cell of its answerControl (with the
    // converters of Converters.xaml and the app's styles, which some cells index on the dictionary itself); the XAML's
    // own cell (question, canvas button, required icon) is the Canvas cell. Checkbox, GridLabel and GridRadio, which only
    // the grid control draws, get a cell holding a BindableQuestionGroup of the one question; Multi-Select, which no
    // piece draws, the plainest cell: its answer and a button for ShowMultiSelectCommand. Swiping right shows the
    // question's options (N/A, failed, forward to next), swiping left removes note/photos or quick-accepts; the toolbar
    // opens the section menu (jump to a question).
    public partial class QuestionPage
    {
        void ShowQuestions()
        {
            var cells = new CustomDataTemplate { new Converters(), Application.Current.Resources };
            Resources.MergedDictionaries.Add(cells);
            MainListView.ItemTemplate = new QuestionInteractiveTemplateSelector
            {
                LabelControl = (DataTemplate)cells["LabelControl"],
                HyperlinkControl = (DataTemplate)cells["HyperlinkControl"],
                CanvasControl = MainListView.ItemTemplate,
                CanvasViewControl = (DataTemplate)cells["CanvasViewControl"],
                GridControl = (DataTemplate)cells["GridControl"],
                PdfControl = (DataTemplate)cells["PdfControl"],
                RadioControl = (DataTemplate)cells["RadioControl"],
                DropdownControl = (DataTemplate)cells["DropdownControl"],
                TextboxControl = (DataTemplate)cells["TextboxControl"],
                EditorControl = (DataTemplate)cells["EditorControl"],
                FloatControl = (DataTemplate)cells["FloatControl"],
                NumberControl = (DataTemplate)cells["NumberControl"],
                FormulaControl = (DataTemplate)cells["FormulaControl"],
                DynamicExpressionControl = (DataTemplate)cells["DynamicExpressionControl"],
                UserDefinedControl = (DataTemplate)cells["UserDefinedControl"],
                ImageControl = (DataTemplate)cells["ImageControl"],
                RangeTextControl = (DataTemplate)cells["RangeTextControl"],
                TimestampControl = (DataTemplate)cells["TimestampControl"],
                GridQuestionControl = new DataTemplate(CreateGridQuestionCell),
                MultiSelectControl = new DataTemplate(CreateMultiSelectCell),
                SignatureControl = new DataTemplate(CreateSignatureQuestionCell),
            };
            MainListView.SetBinding(SfListView.ItemsSourceProperty, "QuestionList");
            MainListView.AllowSwiping = true;
            MainListView.LeftSwipeTemplate = new DataTemplate(typeof(QuestionOptions));
            MainListView.RightSwipeTemplate = CreateSwipeTemplate();
            var menu = new ToolbarItem { Text = "Section Menu" };
            menu.SetBinding(MenuItem.CommandProperty, "SectionMenuCommand");
            ToolbarItems.Add(menu);
        }

        ViewCell CreateMultiSelectCell()
        {
            var question = new Label { FontAttributes = FontAttributes.Bold };
            question.SetBinding(Label.TextProperty, "Question");
            var answer = new Label();
            answer.SetBinding(Label.TextProperty, "TextValue");
            var choose = new Button { ImageSource = (FileImageSource)"dropdown.png" };
            choose.SetBinding(Button.CommandProperty, new Binding("BindingContext.ShowMultiSelectCommand", source: MainListView));
            choose.SetBinding(Button.CommandParameterProperty, new Binding("."));
            return new ViewCell { View = new StackLayout { Children = { question, new StackLayout { Orientation = StackOrientation.Horizontal, Children = { answer, choose } } } } };
        }

        static ViewCell CreateGridQuestionCell()
        {
            var question = new Label { FontAttributes = FontAttributes.Bold };
            question.SetBinding(Label.TextProperty, "Question");
            var group = new BindableQuestionGroup { NumberOfRows = 1, NumberOfColumns = 1 };
            group.UpdateCheckbox += (sender, isChecked) => ((QuestionCellModel)sender).CheckValue = isChecked;
            group.UpdateRadioSelection += (sender, index) =>
            {
                var item = (QuestionCellModel)sender;
                item.RadioButtonSelection = index;
                item.UpdateData();
            };
            var cell = new ViewCell { View = new StackLayout { Children = { question, group } } };
            cell.BindingContextChanged += (sender, e) => group.ItemsSource = new[] { cell.BindingContext };
            return cell;
        }

        /// <summary>
        /// swipe template of the question list: remove note/photo and quick accept
        /// </summary>
        private DataTemplate CreateSwipeTemplate()
        {
            return new DataTemplate(() =>
            {
                var swipeLayout = new StackLayout
                {
                    Style = FindStyle("SwipeStackLayoutStyle"),
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Center
                };

                swipeLayout.Children.Add(CreateSwipeAction("Remove Note/Photo", Color.Red, "BindingContext.RemoveCommentAndPhotoCommand"));
                swipeLayout.Children.Add(CreateSwipeAction("Q/A", Color.Green, "BindingContext.QuickAcceptCommand"));

                return swipeLayout;
            });
        }

        private View CreateSwipeAction(string text, Color textColor, string commandPath)
        {
            var actionButton = new Button
            {
                Text = text,
                Style = FindStyle("SwipeButtonTextStyle"),
                TextColor = textColor
            };
            actionButton.SetBinding(Button.CommandProperty, new Binding(commandPath, source: MainListView));
            actionButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

            var innerGrid = new Grid
            {
                Style = FindStyle("SwipeCellGridStyle"),
                BackgroundColor = Color.LightGray
            };
            innerGrid.Children.Add(actionButton);

            var outerGrid = new Grid
            {
                Style = FindStyle("SwipeCellGridStyle")
            };
            outerGrid.Children.Add(innerGrid);

            return outerGrid;
        }

        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value as Style;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }

            return null;
        }
    }
}
