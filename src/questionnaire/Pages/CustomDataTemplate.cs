/*
 * Builds a resource dictionary of cell templates, one DataTemplate per questionnaire control kind,
 * each stored under a string key such as "LabelControl". Every template wraps a loader whose
 * LoadDataTemplate builds a fresh ViewCell whenever the template's content is created. Each loader
 * keeps the owning dictionary and an ordered parentValues list, which its FindResource and
 * FindByName walk to resolve styles, converters and named elements. CreateQuestionViewCell builds
 * a question-header cell in code, resolving resources through the dictionary's own FindResource.
 */
using System.Collections.Generic;
using Questionnaire.Core.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Questionnaire.Core.Pages
{
    public partial class CustomDataTemplate : ResourceDictionary
    {

        public CustomDataTemplate()
        {
            // Registers every template under its key while the dictionary is being constructed, so
            // lookups by these keys succeed as soon as the instance exists.
            InitializeComponent();
        }

        /// <summary>
        /// Each block gives its loader the template and this dictionary as parentValues. It does so
        /// after the DataTemplate is built, which works because the template only calls the loader
        /// delegate when content is created, not at construction. Keys must stay distinct, since
        /// Add fails on a key already present.
        /// </summary>
        private void InitializeComponent()
        {
            var labelLoader = new LabelControlTemplateLoader { root = this };
            var labelTemplate = new DataTemplate(labelLoader.LoadDataTemplate);
            labelLoader.parentValues = new object[] { labelTemplate, this };
            Add("LabelControl", labelTemplate);

            var hyperlinkLoader = new HyperlinkControlTemplateLoader { root = this };
            var hyperlinkTemplate = new DataTemplate(hyperlinkLoader.LoadDataTemplate);
            hyperlinkLoader.parentValues = new object[] { hyperlinkTemplate, this };
            Add("HyperlinkControl", hyperlinkTemplate);

            var canvasLoader = new CanvasControlTemplateLoader { root = this };
            var canvasTemplate = new DataTemplate(canvasLoader.LoadDataTemplate);
            canvasLoader.parentValues = new object[] { canvasTemplate, this };
            Add("CanvasControl", canvasTemplate);

            var canvasViewLoader = new CanvasViewControlTemplateLoader { root = this };
            var canvasViewTemplate = new DataTemplate(canvasViewLoader.LoadDataTemplate);
            canvasViewLoader.parentValues = new object[] { canvasViewTemplate, this };
            Add("CanvasViewControl", canvasViewTemplate);

            var gridLoader = new GridControlTemplateLoader { root = this };
            var gridTemplate = new DataTemplate(gridLoader.LoadDataTemplate);
            gridLoader.parentValues = new object[] { gridTemplate, this };
            Add("GridControl", gridTemplate);

            var pdfLoader = new PdfControlTemplateLoader { root = this };
            var pdfTemplate = new DataTemplate(pdfLoader.LoadDataTemplate);
            pdfLoader.parentValues = new object[] { pdfTemplate, this };
            Add("PdfControl", pdfTemplate);

            var radioLoader = new RadioControlTemplateLoader { root = this };
            var radioTemplate = new DataTemplate(radioLoader.LoadDataTemplate);
            radioLoader.parentValues = new object[] { radioTemplate, this };
            Add("RadioControl", radioTemplate);

            var dropdownLoader = new DropdownControlTemplateLoader { root = this };
            var dropdownTemplate = new DataTemplate(dropdownLoader.LoadDataTemplate);
            dropdownLoader.parentValues = new object[] { dropdownTemplate, this };
            Add("DropdownControl", dropdownTemplate);

            var textboxLoader = new TextboxControlTemplateLoader { root = this };
            var textboxTemplate = new DataTemplate(textboxLoader.LoadDataTemplate);
            textboxLoader.parentValues = new object[] { textboxTemplate, this };
            Add("TextboxControl", textboxTemplate);

            var editorLoader = new EditorControlTemplateLoader { root = this };
            var editorTemplate = new DataTemplate(editorLoader.LoadDataTemplate);
            editorLoader.parentValues = new object[] { editorTemplate, this };
            Add("EditorControl", editorTemplate);

            var floatLoader = new FloatControlTemplateLoader { root = this };
            var floatTemplate = new DataTemplate(floatLoader.LoadDataTemplate);
            floatLoader.parentValues = new object[] { floatTemplate, this };
            Add("FloatControl", floatTemplate);

            var numberLoader = new NumberControlTemplateLoader { root = this };
            var numberTemplate = new DataTemplate(numberLoader.LoadDataTemplate);
            numberLoader.parentValues = new object[] { numberTemplate, this };
            Add("NumberControl", numberTemplate);

            var formulaLoader = new FormulaControlTemplateLoader { root = this };
            var formulaTemplate = new DataTemplate(formulaLoader.LoadDataTemplate);
            formulaLoader.parentValues = new object[] { formulaTemplate, this };
            Add("FormulaControl", formulaTemplate);

            var dynamicExpressionLoader = new DynamicExpressionControlTemplateLoader { root = this };
            var dynamicExpressionTemplate = new DataTemplate(dynamicExpressionLoader.LoadDataTemplate);
            dynamicExpressionLoader.parentValues = new object[] { dynamicExpressionTemplate, this };
            Add("DynamicExpressionControl", dynamicExpressionTemplate);

            var userDefinedLoader = new UserDefinedControlTemplateLoader { root = this };
            var userDefinedTemplate = new DataTemplate(userDefinedLoader.LoadDataTemplate);
            userDefinedLoader.parentValues = new object[] { userDefinedTemplate, this };
            Add("UserDefinedControl", userDefinedTemplate);

            var imageLoader = new ImageControlTemplateLoader { root = this };
            var imageTemplate = new DataTemplate(imageLoader.LoadDataTemplate);
            imageLoader.parentValues = new object[] { imageTemplate, this };
            Add("ImageControl", imageTemplate);

            var rangeTextLoader = new RangeTextControlTemplateLoader { root = this };
            var rangeTextTemplate = new DataTemplate(rangeTextLoader.LoadDataTemplate);
            rangeTextLoader.parentValues = new object[] { rangeTextTemplate, this };
            Add("RangeTextControl", rangeTextTemplate);

            var timestampLoader = new TimestampControlTemplateLoader { root = this };
            var timestampTemplate = new DataTemplate(timestampLoader.LoadDataTemplate);
            timestampLoader.parentValues = new object[] { timestampTemplate, this };
            Add("TimestampControl", timestampTemplate);

            var footerLoader = new FooterTemplateLoader { root = this };
            var footerTemplate = new DataTemplate(footerLoader.LoadDataTemplate);
            footerLoader.parentValues = new object[] { footerTemplate, this };
            Add("Footer", footerTemplate);
        }

		private sealed partial class HyperlinkControlTemplateLoader
		{
			internal object LoadDataTemplate()
			{
				var cell = new ViewCell();
				// A new NameScope per cell keeps element names inside one generated cell separate
				// from those in other cells built from the same template.
				NameScope.SetNameScope(cell, new NameScope());

				var frame = new Frame();
				var grid = new Grid();
				var container = new StackLayout();
				var headerLayout = new StackLayout();
				var headerLabel = new Label();
				var questionLabel = new Label();
				var questionTap = new TapGestureRecognizer();
				var linkLayout = new StackLayout();
				var linkLabel = new HyperlinkLabel();

				// Style lookups happen on every cell creation; a missing key throws from
				// FindResource rather than leaving the style unset.
				frame.Style = (Style)FindResource("ItemFrameStyle");
				grid.Style = (Style)FindResource("CellGridStyle");

				container.VerticalOptions = LayoutOptions.Fill;
				container.HorizontalOptions = LayoutOptions.Start;

				headerLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
				headerLayout.Style = (Style)FindResource("QuestionHeaderStyle");
				headerLabel.SetBinding(Label.TextProperty, new Binding("SectionHeader"));
				headerLabel.Style = (Style)FindResource("HeaderLabelStyle");
				headerLayout.Children.Add(headerLabel);
				container.Children.Add(headerLayout);

				questionLabel.SetBinding(Label.TextProperty, new Binding("Question"));
				questionLabel.FontAttributes = FontAttributes.Bold;
				// The tap command is read from the BindingContext of the element found as
				// "MainListView". The parameter "." passes the row's own item, so one command can
				// tell which question was tapped.
				questionTap.SetBinding(TapGestureRecognizer.CommandProperty,
					new Binding("Parent.BindingContext.QuestionLabelCommand", source: FindByName("MainListView")));
				questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				questionLabel.GestureRecognizers.Add(questionTap);
				container.Children.Add(questionLabel);

				// The link area shows only while the row's IsExpanded is true, so a collapsed
				// question shows just its header and text.
				linkLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpanded"));
				// Text and Url both bind to TextValue, and two converters split that one value
				// into the shown text and the target address.
				linkLabel.SetBinding(Label.TextProperty,
					new Binding("TextValue", converter: (IValueConverter)FindResource("HyperlinkDisplayTextConverter")));
				linkLabel.SetBinding(HyperlinkLabel.UrlProperty,
					new Binding("TextValue", converter: (IValueConverter)FindResource("HyperlinkUrlConverter")));
				linkLabel.HorizontalOptions = LayoutOptions.Start;
				linkLayout.Children.Add(linkLabel);
				container.Children.Add(linkLayout);

				grid.Children.Add(container);
				frame.Content = grid;
				cell.View = frame;
				return cell;
			}

			/// <summary>
			/// Checks parentValues in order, using the first match from a ResourceDictionary, an
			/// element's Resources or an application's Resources. It then falls back to the current
			/// application's resources and throws KeyNotFoundException when no source has the key.
			/// </summary>
			private object FindResource(string key)
			{
				foreach (var parent in parentValues)
				{
					if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var value))
						return value;
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out value))
						return value;
					if (parent is Application application && application.Resources != null && application.Resources.TryGetValue(key, out value))
						return value;
				}

				if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
					return appValue;

				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}

			/// <summary>
			/// Returns the first non-null match from the name scope of any BindableObject in
			/// parentValues, or null when none holds the name.
			/// </summary>
			private object FindByName(string name)
			{
				foreach (var parent in parentValues)
				{
					if (parent is BindableObject bindable && NameScope.GetNameScope(bindable) is INameScope scope)
					{
						var found = scope.FindByName(name);
						if (found != null)
							return found;
					}
				}

				return null;
			}
		}

        /// <summary>
        /// Prefers this dictionary's own entries; otherwise it reads the application resources
        /// through the indexer, which throws for a missing key.
        /// </summary>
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
            // The star column lets the question text take the remaining width, while the two auto
            // columns shrink to the canvas and required buttons.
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
            // The command comes from the BindingContext of the nearest ListView ancestor, and "."
            // passes the row item as its parameter.
            canvasButton.SetBinding(Button.CommandProperty,
                new Binding("BindingContext.GotoCanvasCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ListView))));
            canvasButton.SetBinding(Button.CommandParameterProperty, ".");
            questionGrid.Children.Add(canvasButton);

            var requiredButton = new Button();
            Grid.SetColumn(requiredButton, 2);
            // The icon is derived from Incomplete through the converter, and the button is shown
            // only for rows whose Mandatory is true.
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
            // Padding bound to FrameBorderWidth exposes the frame's bound background colour around
            // the white inner grid, so the two values together draw a coloured border of that
            // width.
            frame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
            frame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");
            frame.Content = cellGrid;

            return new ViewCell
            {
                View = frame
            };
        }

        private sealed partial class LabelControlTemplateLoader
        {
            /// <summary>
            /// Ordered sources for resource and name lookups: the template, then the dictionary.
            /// </summary>
            internal object[] parentValues;
            internal CustomDataTemplate root;
        }

    }
}
