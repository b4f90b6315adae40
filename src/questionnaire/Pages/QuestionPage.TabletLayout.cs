/*
 * Builds one question's row as a Grid and appends it to ResponsiveContainer, choosing between a
 * phone layout (two equal columns, with each extra piece on its own full-width row) and a tablet
 * layout (five equal columns, with photo frames packed five to a row). The answer view comes from
 * getAnswerView, except that Yes/No answer controls are drawn by GenerateRadioButtons as a Yes and
 * a No button. Tapping either button runs changeBackgroundOfButton for the highlight and pulse.
 * When the answer values read exactly "Yes/No", the tap also writes a fresh response list into the
 * view model.
 */
using System;
using Questionnaire.Core.Models;
using Questionnaire.Core.Utilities.Services;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        /// <summary>
        /// The flag goes to BasePage unchanged; the constructor builds no question row, which
        /// loadRecordWithInfo does on demand.
        /// </summary>
        public QuestionPage(bool isFromStandardChecklist = false) : base(isFromStandardChecklist)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every call creates a new Grid and appends it to ResponsiveContainer, so two calls show
        /// two rows. isTablet only picks the column and row scheme and where each generated piece
        /// goes; the label and answer always sit in row 0, columns 0 and 1.
        /// </summary>
        public void loadRecordWithInfo(bool isTablet = false)
        {
            var grid = new Grid();
            if (isTablet == false)
            {
                // Phone scheme: two equal star columns, label left and answer right, each taking
                // half the width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star});  //LABEL
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });  //QUESTION/ANSWER
                // Nine Auto rows, each as tall as its content; pieces added further down use row
                // indices up to 12.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });


            }
            else
            {
                // Tablet scheme: five equal star columns, each taking a fifth of the width.
                for (int i = 0; i < 5; i++)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star});
                }
                // Three Auto rows; the pieces below are placed in rows 0 to 5.
                for (int i = 0; i < 3; i++)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }

                grid.ColumnDefinitions[0].SetValue(ColumnDefinition.WidthProperty, GridLength.Star);
                grid.ColumnDefinitions[1].SetValue(ColumnDefinition.WidthProperty, GridLength.Star);
                grid.ColumnDefinitions[2].SetValue(ColumnDefinition.WidthProperty, GridLength.Star);
                grid.ColumnDefinitions[3].SetValue(ColumnDefinition.WidthProperty, GridLength.Star);
                grid.ColumnDefinitions[4].SetValue(ColumnDefinition.WidthProperty, GridLength.Star);

                grid.RowDefinitions[0].SetValue(RowDefinition.HeightProperty, GridLength.Auto);
                grid.RowDefinitions[1].SetValue(RowDefinition.HeightProperty, GridLength.Auto);
                grid.RowDefinitions[2].SetValue(RowDefinition.HeightProperty, GridLength.Auto);
            }

            // The question wraps at word boundaries in the platform's large font size, so a long
            // question makes the row taller instead of being cut off.
            var QuestionLabel = new AnswerLabel
            {
                ViewModel = ViewModel,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = FieldHelper.GetPlatformFontSize(NamedSize.Large),
                FieldName = "QuestionLabel"
            };
            // Both calls target a text property; if AnswerLabel.TextProperty is the inherited
            // Label.TextProperty, the binding set second replaces the resource and the label shows
            // Question.Text.
            QuestionLabel.DynamicResource(Label.TextProperty, ResourceBundle.INSPECTION_TEXT);
            QuestionLabel.SetBinding(AnswerLabel.TextProperty, "Question.Text");

            // answerEntry is kept even when the Yes/No grid takes its place on screen, because its
            // IsEnabledRefChanged event is wired at the end of this method.
            AnswerEntry answerEntry = getAnswerView(isTablet);


            View view = answerEntry;
            // For a Yes/No answer control, the right-hand cell holds the two-button grid built
            // from Question.AnswerValues; for any other control, it holds answerEntry itself.
            if (ResponseHelper.IsYesNoAnswerControl(ViewModel.Question.AnswerControl))
            {
                view = GenerateRadioButtons(ViewModel.Question.AnswerValues);
            }

            // Add(view, column, row) places a single cell, so both layouts start with the label at
            // column 0, row 0 and the answer at column 1, row 0.
            grid.Children.Add(QuestionLabel, 0, 0);
            grid.Children.Add(view, 1, 0);
            if (isTablet == false)
            {
                // This overload is (left, right, top, bottom) with right and bottom exclusive, so
                // (0, 2, 1, 2) spans columns 0 and 1 in row 1. Each following piece moves down one
                // row, ending with GenerateAddPhoto1 in row 12.
                grid.Children.Add(GenerateIcon(), 0, 2, 1, 2);
                grid.Children.Add(GeneratePhotoFrame(), 0, 2, 2, 3);
                grid.Children.Add(GenerateSecondPhotoFrame(), 0, 2, 3, 4);
                grid.Children.Add(GenerateThirdPhotoFrame(), 0, 2, 4, 5);
                grid.Children.Add(GenerateFourthFrame(), 0, 2, 5, 6);
                grid.Children.Add(GenerateFithFrame(), 0, 2, 6, 7);
                grid.Children.Add(GenerateSixthFrame(), 0, 2, 7, 8);
                grid.Children.Add(GenerateSeventhFrame(), 0, 2, 8, 9);
                grid.Children.Add(GenerateEighthFrame(), 0, 2, 9, 10);
                grid.Children.Add(GenerateNinthFrame(), 0, 2, 10, 11);
                grid.Children.Add(GenerateAddPhoto(), 0, 2, 11, 12);
                grid.Children.Add(GenerateAddPhoto1(), 0, 2, 12, 13);

            }
            else
            {
                // The icon spans all five columns of row 1 and row 2 stays empty. The five photo
                // frames fill row 3, the next four frames plus GenerateAddPhoto fill row 4, and
                // GenerateAddPhoto1 sits alone in column 0 of row 5.
                grid.Children.Add(GenerateIcon(), 0, 5, 1, 2);
                grid.Children.Add(GeneratePhotoFrame(), 0, 3);
                grid.Children.Add(GenerateSecondPhotoFrame(), 1, 3);
                grid.Children.Add(GenerateThirdPhotoFrame(), 2, 3);
                grid.Children.Add(GenerateFourthFrame(), 3, 3);
                grid.Children.Add(GenerateFithFrame(), 4, 3);
                grid.Children.Add(GenerateSixthFrame(), 0, 4);
                grid.Children.Add(GenerateSeventhFrame(), 1, 4);
                grid.Children.Add(GenerateEighthFrame(), 2, 4);
                grid.Children.Add(GenerateNinthFrame(), 3, 4);
                grid.Children.Add(GenerateAddPhoto(), 4, 4);
                grid.Children.Add(GenerateAddPhoto1(), 0, 5);

                AddImageDialogBehavior addImageGridBehavior = new AddImageDialogBehavior() { Grid = grid };
            }
            ResponsiveContainer.Children.Add(grid);

            // Whenever answerEntry's enabled state changes, its IsEnabled value is copied by
            // reflection into IsViewEnable on the QuestionView's binding context. This needs
            // view's binding context to be a QuestionViewModel, and the runtime type of
            // QuestionView.BindingContext to expose a settable IsViewEnable. Otherwise the as-cast
            // or GetProperty yields null and the handler throws NullReferenceException.
            answerEntry.IsEnabledRefChanged += (sender, e) => (view.BindingContext as QuestionViewModel).QuestionView.BindingContext.GetType().GetProperty("IsViewEnable").SetValue((view.BindingContext as QuestionViewModel).QuestionView.BindingContext, answerEntry.IsEnabled);

        }

        /// <summary>
        /// response is the question's AnswerValues string, captured by both click handlers. The
        /// result is a one-row, two-column grid, each column sized by FieldHelper.TextViewWidth.
        /// </summary>
        private View GenerateRadioButtons(string response)
        {
            var grid = new Grid();
            grid.Padding = 1;
            double labelSize = FieldHelper.GetPlatformFontSize(NamedSize.Medium);
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = FieldHelper.TextViewWidth });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = FieldHelper.TextViewWidth });
            grid.RowDefinitions.Add(new RowDefinition { Height = FieldHelper.TextViewHeight });

            // The caption is read from the page resources by key, and the indexer throws if "Yes"
            // is absent; the No button below does the same with "No".
            var yesButton = new Button
            {
                Text = Resources["Yes"].ToString(),
                BackgroundColor = Color.Transparent,
                TextColor = Color.Black,
                BindingContext = ViewModel.Question,
                Padding = 1,
                Style = FieldHelper.ButtonStyle,
                FontSize = labelSize,
            };
            // changeBackgroundOfButton is async void and not awaited, so the response update below
            // runs while the pulse animation is still playing.
            yesButton.Clicked += (sender, e) =>
            {
                if (sender is Button senderButton)
                {
                    changeBackgroundOfButton(senderButton);
                }
                // The comparison is ordinal and case-sensitive: only answer values equal to
                // exactly "Yes/No" replace ViewModel._activityResponse.Responses, and other values
                // only change the button's look. The update receives the answer values string, not
                // which button was pressed.
                if (response == "Yes/No")
                {
                    ViewModel._activityResponse.Responses = ViewModel.StandardChecklistResponseUpdate(response);
                }
            };
            var noButton = new Button
            {
                Text = Resources["No"].ToString(),
                BackgroundColor = Color.Transparent,
                TextColor = Color.Black,
                FontSize = labelSize,
                BindingContext = ViewModel.Question,
                Padding = 1,
                Style = FieldHelper.ButtonStyle,
            };
            noButton.Clicked += (sender, e) =>
            {
                if (sender is Button senderButton)
                {
                    changeBackgroundOfButton(senderButton);
                }
                if (response == "Yes/No")
                {
                    ViewModel._activityResponse.Responses = ViewModel.StandardChecklistResponseUpdate(response);
                }
            };

            grid.Children.Add(yesButton);
            grid.Children.Add(noButton);
            // Column choice follows FlowDirection: left-to-right puts Yes in column 0 and No in
            // column 1, and right-to-left swaps them.
            yesButton.SetValue(Grid.ColumnProperty, FlowDirection.RightToLeft.Equals(FlowDirection) ? 1 : 0);
            noButton.SetValue(Grid.ColumnProperty, FlowDirection.RightToLeft.Equals(FlowDirection) ? 0 : 1);
            return grid;
        }

        /// <summary>
        /// Paints the tapped button dark blue with white text, then pulses it. With AnchorY 0 the
        /// scale is anchored at the top edge, so the button grows downward to 110% over 250 ms and
        /// returns to 100% over another 250 ms, both eased with SinInOut. The colours stay set
        /// afterwards.
        /// </summary>
        private async void changeBackgroundOfButton(Button button)
        {
            button.BackgroundColor = InspectionConstant.DARKBLUE;
            button.TextColor = Color.White;
            button.AnchorY = 0;
            await button.ScaleTo(1.10, 250, Easing.SinInOut);
            await button.ScaleTo(1, 250, Easing.SinInOut);
            // After the pulse the anchor moves to the bottom edge, which only affects later
            // scaling or rotation of this button.
            button.AnchorY = (double)1;
        }
    }
}
