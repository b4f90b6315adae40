using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Helper;

using Questionnaire.Core.Common;
using Questionnaire.Core.Controller;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.ViewModels;
using Questionnaire.Core.Utilities;
using Questionnaire.Core.Models;
using Couchbase.Lite;
using MetaMedia;
using Xamarin.Essentials;
using Plugin.Media.Abstractions;
using Plugin.Media;

#if __IOS__
using Questionnaire.iOS.CustomRenderer;
#endif

#if __ANDROID__
using Questionnaire.Android.CustomRenderer;
using Android.Provider;
using Android.Database;
using MetaMedia;
#endif

namespace Questionnaire.Core.Pages
{
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {

        //Current cell tapped
        private ViewCell _ViewCellTapped = null;
       
        public ViewCell ViewCellTapped
        {
            get { return _ViewCellTapped; }
        }

        public QuestionInteractivePage()
        {
            InitializeComponent();
            Helpers.OnDeviceOrientationChanged -= Helpers_OnDeviceOrientationChanged;
            Helpers.OnDeviceOrientationChanged += Helpers_OnDeviceOrientationChanged;

            var orientation = Helpers.CurrentOrientation();
            this.DeviceOrientationChanged(orientation);
        }

        public void ScrollToFocusEntry(Entry entryA, bool animated)
        {
        }

        private void Helpers_OnDeviceOrientationChanged(object sender, Plugin.DeviceOrientation.Abstractions.OrientationChangedEventArgs e)
        {
            var orientation = Helpers.CurrentOrientation();
            this.DeviceOrientationChanged(orientation);
            
        }

        // Looks up a resource on the page first, then on the application
        private T GetResource<T>(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return (T)value;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return (T)value;
            }
            return default(T);
        }

        // Builds the cell of a question row: an optional section header and the question frame
        private ViewCell CreateQuestionCell()
        {
            var cellGrid = new Grid
            {
                Style = GetResource<Style>("CellGridStyle"),
                BackgroundColor = Color.White
            };

            var cellStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0)
            };

            // Section header
            var headerGrid = new Grid
            {
                Style = GetResource<Style>("QuestionHeaderStyle")
            };
            headerGrid.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
            headerGrid.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("SectionNA", converter: GetResource<IValueConverter>("SectionNABGColorConverter")));
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var headerLabel = new Label();
            Grid.SetColumn(headerLabel, 0);
            headerLabel.SetBinding(Label.TextProperty, "SectionHeader");
            headerLabel.Style = GetResource<Style>("HeaderLabelStyle");
            headerLabel.BackgroundColor = Color.Transparent;
            headerLabel.Padding = new Thickness(0, 3, 0, 0);
            var headerTap = new TapGestureRecognizer();
            headerTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.SectionLabelCommand", source: MainListView));
            headerTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            headerLabel.GestureRecognizers.Add(headerTap);
            headerGrid.Children.Add(headerLabel);

            var sectionNAButton = new ImageButton();
            Grid.SetColumn(sectionNAButton, 1);
            sectionNAButton.SetBinding(ImageButton.SourceProperty,
                new Binding("SectionNA", converter: GetResource<IValueConverter>("NAImageConverter")));
            sectionNAButton.Style = GetResource<Style>("ButtonIconStyle");
            sectionNAButton.SetBinding(ImageButton.CommandProperty,
                new Binding("BindingContext.ChangeSectionNACommand", source: MainListView));
            sectionNAButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            headerGrid.Children.Add(sectionNAButton);

            var editSectionButton = new ImageButton();
            Grid.SetColumn(editSectionButton, 2);
            editSectionButton.Source = "edit.png";
            editSectionButton.Style = GetResource<Style>("ButtonIconStyle");
            editSectionButton.SetBinding(ImageButton.CommandProperty,
                new Binding("BindingContext.EditSectionCommand", source: MainListView));
            editSectionButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            headerGrid.Children.Add(editSectionButton);

            cellStack.Children.Add(headerGrid);

            // Question frame
            var questionFrame = new Frame
            {
                Style = GetResource<Style>("ItemFrameStyle")
            };
            questionFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowSection");
            questionFrame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
            questionFrame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");

            var questionStack = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = Color.White
            };

            var questionGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            Grid.SetColumn(questionGrid, 0);
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var notApplicableButton = new ImageButton();
            Grid.SetColumn(notApplicableButton, 0);
            notApplicableButton.SetBinding(ImageButton.SourceProperty,
                new Binding("NotApplicable", converter: GetResource<IValueConverter>("NAImageConverter")));
            notApplicableButton.Style = GetResource<Style>("ButtonIcon28Style");
            notApplicableButton.SetBinding(ImageButton.CommandProperty,
                new Binding("BindingContext.ChangeNACommand", source: MainListView));
            notApplicableButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            notApplicableButton.VerticalOptions = LayoutOptions.Start;
            questionGrid.Children.Add(notApplicableButton);

            var questionLabel = new Label();
            Grid.SetColumn(questionLabel, 2);
            questionLabel.SetBinding(Label.TextProperty, "Question");
            questionLabel.Style = GetResource<Style>("LabelWithThemeStyle");
            questionGrid.Children.Add(questionLabel);

            var pdfButton = new ImageButton();
            Grid.SetColumn(pdfButton, 3);
            pdfButton.SetBinding(ImageButton.SourceProperty, "CanvasImageFile");
            pdfButton.Style = GetResource<Style>("ButtonIconStyle");
            pdfButton.SetBinding(ImageButton.CommandProperty,
                new Binding("BindingContext.GotoPdfCommand", source: MainListView));
            pdfButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            questionGrid.Children.Add(pdfButton);

            var requiredButton = new ImageButton();
            Grid.SetColumn(requiredButton, 4);
            requiredButton.SetBinding(ImageButton.SourceProperty,
                new Binding("Incomplete", converter: GetResource<IValueConverter>("RequiredControlIconConverter")));
            requiredButton.Style = GetResource<Style>("ButtonIconStyle");
            requiredButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");
            questionGrid.Children.Add(requiredButton);

            var originalFormButton = new ImageButton();
            Grid.SetColumn(originalFormButton, 5);
            originalFormButton.Source = "getorigform.png";
            originalFormButton.Style = GetResource<Style>("ButtonIconStyle");
            originalFormButton.SetBinding(ImageButton.CommandProperty,
                new Binding("BindingContext.GetOriginalFormCommand", source: MainListView));
            originalFormButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            questionGrid.Children.Add(originalFormButton);

            questionStack.Children.Add(questionGrid);
            questionFrame.Content = questionStack;
            cellStack.Children.Add(questionFrame);
            cellGrid.Children.Add(cellStack);

            return new ViewCell { View = cellGrid };
        }
    }
}
