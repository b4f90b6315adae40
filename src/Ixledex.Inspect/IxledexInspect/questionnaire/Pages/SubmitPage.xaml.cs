using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Questionnaire.Core.Behaviors;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubmitPage : BasePage<ViewModels.SubmitViewModel>
    {
        public SubmitPage()
        {
            InitializeComponent();
            CreateTemplate();
        }

        private void CreateTemplate()
        {
            var dataTemplate = new DataTemplate(() =>
            {
                var Main = new ViewCell();
                var mainFrame = new Frame();
                mainFrame.Style = (Style)Application.Current.Resources["ItemFrameStyle"];
                mainFrame.SetBinding(Frame.PaddingProperty, new Binding("FrameBorderWidth"));
                mainFrame.SetBinding(Frame.BackgroundColorProperty, new Binding("FrameBorderColor"));
                var mainGrid = new Grid();
                mainGrid.Style = (Style)Application.Current.Resources["CellGridStyle"];
                mainGrid.BackgroundColor = Color.White;

                #region SectionHeader
                var stackHeadNotes = new StackLayout();
                stackHeadNotes.SetBinding(StackLayout.IsVisibleProperty, "DisplaySectionHeader");
                stackHeadNotes.Style = (Style)Application.Current.Resources["QuestionHeaderStyle"];
                var lblSectionHeaderName = new Label();
                lblSectionHeaderName.SetBinding(Label.TextProperty, "SectionHeader");
                lblSectionHeaderName.Style = (Style)Application.Current.Resources["HeaderLabelStyle"];
                stackHeadNotes.Children.Add(lblSectionHeaderName);
                #endregion SectionHeader

                var PaddinggMainGrid = new Grid();

                PaddinggMainGrid.Style = (Style)Application.Current.Resources["NoPaddingCellGridStyle"];

                #region QuestionLabel
                PaddinggMainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
                PaddinggMainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                var lblQuestionname = new Label();
                lblQuestionname.SetBinding(Label.TextProperty, "Question");
                lblQuestionname.FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold");
                var labelTapGestureRecognizer = new TapGestureRecognizer();
                labelTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(path: "BindingContext.QuestionLabelCommand", source: MainListView));
                labelTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                lblQuestionname.GestureRecognizers.Add(labelTapGestureRecognizer);
                PaddinggMainGrid.Children.Add(lblQuestionname);
                #endregion

                var leftTappedGesturesGrid = new Grid();

                leftTappedGesturesGrid.Style = (Style)Application.Current.Resources["NoPaddingCellGridStyle"];

                leftTappedGesturesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                leftTappedGesturesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                leftTappedGesturesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                leftTappedGesturesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                leftTappedGesturesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                leftTappedGesturesGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("26") });
                #region Incompleted
                ImageButton incompleteButton = new ImageButton();
                incompleteButton.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete", converter: (IValueConverter)Application.Current.Resources["RequiredControlIconConverter"]));
                incompleteButton.Style = (Style)Application.Current.Resources["ButtonIconStyle"];
                incompleteButton.SetBinding(ImageButton.IsVisibleProperty, "Mandatory");
                leftTappedGesturesGrid.Children.Add(incompleteButton);
                #endregion

                #region Failed
                ImageButton failButton = new ImageButton();
                failButton.SetBinding(ImageButton.SourceProperty, "FailedImageFile");
                failButton.Style = (Style)Application.Current.Resources["ButtonIconStyle"];
                failButton.SetBinding(ImageButton.CommandProperty, new Binding(path: "BindingContext.GotoFailedReasonCommand", source: MainListView));
                failButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                leftTappedGesturesGrid.Children.Add(failButton, 1, 0);
                #endregion

                #region Note
                ImageButton noteButton = new ImageButton();
                noteButton.SetBinding(ImageButton.SourceProperty, "NoteImageFile");
                noteButton.Style = (Style)Application.Current.Resources["ButtonIconStyle"];
                noteButton.SetBinding(ImageButton.CommandProperty, new Binding(path: "BindingContext.GotoNotesCommand", source: MainListView));
                noteButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                leftTappedGesturesGrid.Children.Add(noteButton, 2, 0);
                #endregion Note

                #region Camera
                ImageButton cameraButton = new ImageButton();
                cameraButton.SetBinding(ImageButton.SourceProperty, "CameraImageFile");
                cameraButton.Style = (Style)Application.Current.Resources["ButtonIconStyle"];
                cameraButton.SetBinding(ImageButton.CommandProperty, new Binding(path: "BindingContext.GotoImageCommand", source: MainListView));
                cameraButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                leftTappedGesturesGrid.Children.Add(cameraButton, 3, 0);
                #endregion
                #region NA
                ImageButton naButton = new ImageButton();
                naButton.SetBinding(ImageButton.SourceProperty, new Binding("NotApplicable", converter: (IValueConverter)Application.Current.Resources["NAImageConverter"]));
                naButton.Style = (Style)Application.Current.Resources["ButtonIconStyle"];
                naButton.SetBinding(ImageButton.CommandProperty, new Binding(path: "BindingContext.ChangeNACommand", source: MainListView));
                naButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                leftTappedGesturesGrid.Children.Add(naButton, 4, 0);

                #endregion
                PaddinggMainGrid.Children.Add(leftTappedGesturesGrid, 1, 0);
                #region BottomSep
                var stackSepLine = new StackLayout();
                stackSepLine.SetBinding(StackLayout.IsVisibleProperty, "IsExpanded");
                var grdSepLine = new Grid();
                grdSepLine.Style = (Style)Application.Current.Resources["NoPaddingCellGridStyle"];

                grdSepLine.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                grdSepLine.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
                grdSepLine.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("40") });

                var entry = new Entry();

                entry.SetBinding(Entry.TextProperty, new Binding("TextValue", BindingMode.TwoWay));
                entry.MaxLength = 1000;
                entry.SetBinding(VisualElement.WidthRequestProperty, new Binding(path: "ControlWidth"));
                entry.SetBinding(VisualElement.IsEnabledProperty, new Binding(path: "BindingContext.IsControlEnabled", source: MainListView));
                var effectBehavior = new EventToCommandBehavior();
                effectBehavior.EventName = "Unfocused";
                effectBehavior.UseInputParameter = true;
                effectBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding(path: "BindingContext.EntryUnfocusedCommand", source: MainListView));
                effectBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
                entry.Behaviors.Add(effectBehavior);
                grdSepLine.Children.Add(entry);
                var lblUnitOfMeasurement = new Label();
                lblUnitOfMeasurement.SetBinding(Label.TextProperty, "UnitOfMeasure");
                lblUnitOfMeasurement.FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold");
                lblUnitOfMeasurement.Margin = new Thickness(10, 10, 0, 0);
                grdSepLine.Children.Add(lblUnitOfMeasurement, 1, 0);
                #endregion BottomSep

                stackSepLine.Children.Add(grdSepLine);

                var rowCombined = new StackLayout();
                rowCombined.VerticalOptions = LayoutOptions.Fill;
                rowCombined.Children.Add(stackHeadNotes);
                rowCombined.Children.Add(PaddinggMainGrid);
                rowCombined.Children.Add(stackSepLine);

                mainGrid.Children.Add(rowCombined);
                mainFrame.Content = mainGrid;
                Main.View = mainFrame;
                return Main;
            });

            MainListView.ItemTemplate = dataTemplate;

        }
    }
}
