using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Questionnaire.Core.ViewModels;
using Plugin.Permissions;
using Plugin.Media;
using Plugin.Media.Abstractions;


using ExifLib;
using Questionnaire.Core.Interfaces;
using Questionnaire.Core.Models;
using Questionnaire.Core.Common;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.Common.Settings;
using Syncfusion.SfPdfViewer.XForms;
using Syncfusion.Pdf;
using Questionnaire.Core.Common.Fonts;

namespace Questionnaire.Core.Pages
{
    public partial class SubmitPage : BasePage<SubmitViewModel>
    {
        List<Questionnaire.Core.Models.Unit> units;
        public SubmitPage()
        {
            InitializeComponent();

#if __ANDROID__ 
            if (ViewModel.Question.Sync)
            {
                MainListView.ItemSize = 500;
                SyncData.IsVisible = false;
            }
#endif
            
#if __IOS__ 
            if (ViewModel.Question.Sync)
            {
                MainListView.ItemSize = 120;
                SyncData.IsVisible = false;
            }
#endif
            InitView();

        }

        void InitView()
        {
        }

        private DataTemplate ListViewTemplate()
        {
            return new DataTemplate(CreateItemCell);
        }

        private ViewCell CreateItemCell()
        {

            var viewCell = new ViewCell();
            var frame = new Frame
            {
                Style = (Style)Application.Current.Resources["ItemFrameStyle"]
            };
            frame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
            frame.SetBinding(BackgroundColorProperty, "FrameBorderColor");

            Grid grid = new Grid
            {
                Style = (Style)Application.Current.Resources["CellGridStyle"]
                , BackgroundColor = Color.White
            };

            var contentStackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill
            };
 
            var mainStackLayout = new StackLayout { 
                Orientation = StackOrientation.Vertical
            };

            var questionHeaderlayout = new StackLayout
            {
                IsVisible = true
                ,
                Style = (Style)Application.Current.Resources["QuestionHeaderStyle"],
            };
            questionHeaderlayout.SetBinding(IsVisibleProperty, "DisplaySectionHeader");
            var headline = new Label()
            {
                Style = (Style)Application.Current.Resources["HeaderLabelStyle"],

            };
            headline.SetBinding(Label.TextProperty, "SectionHeader");

            questionHeaderlayout.Children.Add(headline);

            mainStackLayout.Children.Add(questionHeaderlayout);

            var mainLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };

            var layout = new Grid() {
                Style = (Style)Application.Current.Resources["NoPaddingCellGridStyle"]
            };

            layout.SetBinding(BackgroundColorProperty, "QuestionBackground");
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });


            var question = new Label()
            { FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold")
            };
            question.SetBinding(Label.TextProperty, "Question");
            question.SetValue(Grid.ColumnProperty, 0);

            var questionTapLabelGestureRecognizer = new TapGestureRecognizer();
            questionTapLabelGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty
                , new Binding("BindingContext.QuestionLabelCommand", source: this.MainListView)) ;
            questionTapLabelGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty
                        , new Binding("."));
            question.GestureRecognizers.Add(questionTapLabelGestureRecognizer);

            layout.Children.Add(question);

            var buttonLayout = new Grid() {
                Style = (Style)Application.Current.Resources["NoPaddingCellGridStyle"]

            };
            buttonLayout.SetValue(Grid.ColumnProperty, 1);

            buttonLayout.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("26") });
            buttonLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            buttonLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            buttonLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            buttonLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            buttonLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

            var requiredIcon = new ImageButton
            {
                Style = (Style)Application.Current.Resources["ButtonIconStyle"]
                       ,

            };

            requiredIcon.SetBinding(ImageButton.SourceProperty
                , new Binding( "Incomplete", converter:(IValueConverter)Application.Current.Resources["RequiredControlIconConverter"]));
            requiredIcon.SetBinding(IsVisibleProperty, "Mandatory");
            
            buttonLayout.Children.Add(requiredIcon);

            var failedImageIcon = new ImageButton
            {
                Style = (Style)Application.Current.Resources["ButtonIconStyle"]
            };
            failedImageIcon.SetValue(Grid.ColumnProperty, 1);
            failedImageIcon.SetBinding(ImageButton.SourceProperty , "FailedImageFile");
            failedImageIcon.SetBinding(ImageButton.CommandProperty
                        , new Binding("BindingContext.GotoFailedReasonCommand", source: this.MainListView));
            failedImageIcon.SetBinding(ImageButton.CommandParameterProperty
                        , new Binding("."));
            buttonLayout.Children.Add(failedImageIcon);

            var noteImageIcon = new ImageButton
            {
                Style = (Style)Application.Current.Resources["ButtonIconStyle"]
            };
            noteImageIcon.SetValue(Grid.ColumnProperty, 2);
            noteImageIcon.SetBinding(ImageButton.SourceProperty, "NoteImageFile");
            noteImageIcon.SetBinding(ImageButton.CommandProperty
                        , new Binding("BindingContext.GotoNotesCommand", source: this.MainListView));
            noteImageIcon.SetBinding(ImageButton.CommandParameterProperty
                        , new Binding("."));
            buttonLayout.Children.Add(noteImageIcon);

            var cameraImageIcon = new ImageButton
            {
                Style = (Style)Application.Current.Resources["ButtonIconStyle"]
            };
            cameraImageIcon.SetValue(Grid.ColumnProperty, 3);
            cameraImageIcon.SetBinding(ImageButton.SourceProperty, "CameraImageFile");
            cameraImageIcon.SetBinding(ImageButton.CommandProperty
                        , new Binding("BindingContext.GotoImageCommand", source: this.MainListView));
            cameraImageIcon.SetBinding(ImageButton.CommandParameterProperty
                        , new Binding("."));
            buttonLayout.Children.Add(cameraImageIcon);


            var naImageIcon = new ImageButton
            {
                Style = (Style)Application.Current.Resources["ButtonIconStyle"]
            };
            naImageIcon.SetValue(Grid.ColumnProperty, 4);
            naImageIcon.SetBinding(ImageButton.SourceProperty, new Binding ("NotApplicable", converter:(IValueConverter)Application.Current.Resources["NAImageConverter"]));
 
            naImageIcon.SetBinding(ImageButton.CommandProperty
                        , new Binding("BindingContext.ChangeNACommand", source: this.MainListView));
            naImageIcon.SetBinding(ImageButton.CommandParameterProperty
                    , new Binding ("."));
            buttonLayout.Children.Add(naImageIcon);

            layout.Children.Add(buttonLayout);
            mainLayout.Children.Add(layout);
            mainStackLayout.Children.Add(mainLayout);
            // End of the main layout

            // Radio section
            var answerButtonLayout = new StackLayout();
            answerButtonLayout.SetBinding(IsVisibleProperty, "IsExpanded");


            var answerLayout = new Grid
            {
                Style = (Style)Application.Current.Resources["NoPaddingCellGridStyle"]
            };
            answerLayout.SetValue(Grid.ColumnProperty, 1);

            answerLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
            answerLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("40") });

            answerLayout.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            answerLayout.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

            var radioStackLayout = new StackLayout();

            var sourceRadioButton = new BindableButtonGroup() {
                MinimumWidth = 140
            };
            sourceRadioButton.SetValue(Grid.RowProperty, 0);
            sourceRadioButton.SetValue(Grid.ColumnProperty, 0);

            sourceRadioButton.SetBinding(BindableButtonGroup.RadioOrientationProperty, "RadioOrientation");
            sourceRadioButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsControlEnabled", source: this.MainListView));

            sourceRadioButton.SetValue(BindableButtonGroup.UnansweredItemsDelimitedProperty, "0");
            sourceRadioButton.SetValue(BindableButtonGroup.UnansweredSelectedBackgroundColorProperty,  Color.FromRgba(255, 223, 117, 255));

            sourceRadioButton.SetBinding(BindableButtonGroup.FailedItemsDelimitedProperty, "FailedValue");
            sourceRadioButton.SetValue(BindableButtonGroup.FailedItemSelectedBackgroundColorProperty,Color.FromRgba(255, 183, 191, 255));

            sourceRadioButton.SetValue(BindableButtonGroup.SelectedBackgroundColorProperty, Color.FromRgba(184, 224, 180, 255));
            sourceRadioButton.SetValue(BindableButtonGroup.UnselectedBackgroundColorProperty, Color.Silver);
            sourceRadioButton.SetValue(BindableButtonGroup.SelectedLabelColorProperty, Color.Black);
            sourceRadioButton.SetValue(BindableButtonGroup.UnselectedLabelColorProperty, Color.Black);

            sourceRadioButton.SetBinding(BindableButtonGroup.SelectedIndexProperty, new Binding("RadioButtonSelection", BindingMode.TwoWay));
            sourceRadioButton.SetValue(VisualElement.VerticalOptionsProperty, LayoutOptions.Start);

            sourceRadioButton.SetBinding(BindableButtonGroup.ItemsSourceProperty, "Choices");
 
            radioStackLayout.Children.Add(sourceRadioButton);
            answerLayout.Children.Add(radioStackLayout);

            // Data comment entry
            var commentLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Fill
            };
            commentLayout.SetValue(Grid.RowProperty, 1);
            commentLayout.SetValue(Grid.ColumnProperty, 0);
            commentLayout.SetValue(Grid.ColumnSpanProperty, 2);

            var commentStackLabel = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            var textLabel = new Label()
            {
                Text = "Comment"
            };
            commentStackLabel.Children.Add(textLabel);

            var clearCommentIcon = new ImageButton
            {
                Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("save.png"),
                Style = (Style)Application.Current.Resources["ButtonIconStyle"]
            };
            clearCommentIcon.SetBinding(ImageButton.CommandProperty
                        , new Binding("BindingContext.EntryUnfocusedCommand", source: this.MainListView));
            clearCommentIcon.SetBinding(ImageButton.CommandParameterProperty
                        , new Binding("."));
            commentStackLabel.Children.Add(clearCommentIcon);

            commentLayout.Children.Add(commentStackLabel);

            var entry= new Entry
            {
               MaxLength = 1000
            };

            entry.SetBinding(Entry.TextProperty, new Binding ("CommentText", BindingMode.TwoWay));
            entry.SetBinding(Entry.IsEnabledProperty, new Binding("BindingContext.IsControlEnabled", source: this.MainListView));

            Behaviors.EventToCommandBehavior behaviour = new Behaviors.EventToCommandBehavior();
            behaviour.SetValue(Behaviors.EventToCommandBehavior.EventNameProperty, "Unfocused");
            behaviour.SetValue(Behaviors.EventToCommandBehavior.UseInputParameterProperty, true);
            behaviour.SetBinding(Behaviors.EventToCommandBehavior.CommandProperty, 
                    new Binding("BindingContext.EntryUnfocusedCommand", source: this.MainListView));
            behaviour.SetBinding(Behaviors.EventToCommandBehavior.CommandParameterProperty
                    , new Binding ("."));

            entry.Behaviors.Add(behaviour);
            commentLayout.Children.Add(entry);

            answerLayout.Children.Add(commentLayout);

            answerButtonLayout.Children.Add(answerLayout);

            mainStackLayout.Children.Add(answerButtonLayout);

            contentStackLayout.Children.Add(mainStackLayout);

            grid.Children.Add(contentStackLayout);

            frame.Content = grid; // main frame
            viewCell.View = frame;
            return viewCell;
 
        }
    }
}
