/*
 * Builds in code the list cell for a question row. The cell is a framed white grid holding an
 * optional section header, then the question text, a PDF button and a required-state icon. Styles
 * and the converter are looked up by key through FindResource, and the PDF button's command source
 * is found by name through FindReference. Both lookups walk parentValues in order and throw
 * XamlParseException when nothing matches, so every key and name must be reachable when
 * LoadDataTemplate runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages {

	public partial class CustomDataTemplate : ResourceDictionary {

		private sealed partial class PdfControlTemplateLoader {

			internal object LoadDataTemplate() {
				var cell = new ViewCell();
				// Gives the new cell its own empty name scope.
				NameScope.SetNameScope(cell, new NameScope());

				var frame = new Frame();
				frame.Style = (Style)FindResource("ItemFrameStyle");
				// Padding and background are bound together, so the border is a strip of
				// FrameBorderColor, FrameBorderWidth thick, showing around the white grid set
				// below.
				frame.SetBinding(Layout.PaddingProperty, new Binding("FrameBorderWidth"));
				frame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FrameBorderColor"));

				var cellGrid = new Grid();
				cellGrid.Style = (Style)FindResource("CellGridStyle");
				cellGrid.BackgroundColor = Color.White;

				var outerStack = new StackLayout {
					VerticalOptions = LayoutOptions.Fill,
				};

				var contentStack = new StackLayout {
					Orientation = StackOrientation.Vertical,
				};

				var headerStack = new StackLayout();
				headerStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
				headerStack.Style = (Style)FindResource("QuestionHeaderStyle");

				var headerLabel = new Label();
				headerLabel.SetBinding(Label.TextProperty, new Binding("SectionHeader"));
				headerLabel.Style = (Style)FindResource("HeaderLabelStyle");
				headerStack.Children.Add(headerLabel);
				contentStack.Children.Add(headerStack);

				var questionGrid = new Grid();
				questionGrid.Style = (Style)FindResource("NoPaddingCellGridStyle");
				// The question text takes the remaining width, and the two button columns size to
				// their content.
				questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

				var questionLabel = new Label();
				Grid.SetColumn(questionLabel, 0);
				questionLabel.SetBinding(Label.TextProperty, new Binding("Question"));
				questionLabel.FontAttributes = FontAttributes.Bold;
				questionGrid.Children.Add(questionLabel);

				var pdfButton = new Button();
				Grid.SetColumn(pdfButton, 1);
				pdfButton.SetBinding(Button.ImageProperty, new Binding("CanvasImageFile"));
				pdfButton.HeightRequest = 26.0;
				pdfButton.WidthRequest = 40.0;
				// The command belongs to the binding context of the list view's parent, not to the
				// row item, so it is reached through the MainListView reference. The parameter
				// bound to "." passes the row item itself.
				pdfButton.SetBinding(Button.CommandProperty, new Binding("Parent.BindingContext.GotoPdfCommand", source: FindReference("MainListView")));
				pdfButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
				questionGrid.Children.Add(pdfButton);

				var requiredButton = new Button();
				Grid.SetColumn(requiredButton, 2);
				// The converter turns Incomplete into the icon, and the binding below shows the
				// button only for Mandatory items.
				requiredButton.SetBinding(Button.ImageProperty, new Binding("Incomplete", converter: (IValueConverter)FindResource("RequiredControlIconConverter")));
				requiredButton.Style = (Style)FindResource("ButtonImageStyle");
				requiredButton.HeightRequest = 26.0;
				requiredButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Mandatory"));
				questionGrid.Children.Add(requiredButton);

				contentStack.Children.Add(questionGrid);
				outerStack.Children.Add(contentStack);
				cellGrid.Children.Add(outerStack);
				frame.Content = cellGrid;
				cell.View = frame;
				return cell;
			}

			object FindResource(string key) {
				foreach (var parent in parentValues) {
					// A provider's Resources are read only once created, so this lookup never
					// forces their creation. A parent that is neither kind is passed over. The
					// first match wins, and application resources are the last resort.
					var dictionary = parent is IResourcesProvider provider && provider.IsResourcesCreated
						? provider.Resources
						: parent as ResourceDictionary;
					if (dictionary != null && dictionary.TryGetValue(key, out var value))
						return value;
				}
				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
					return appValue;
				throw new XamlParseException($"StaticResource not found for key {key}");
			}

			object FindReference(string name) {
				foreach (var parent in parentValues) {
					// Only bindable parents carry a name scope, so others are skipped. The first
					// scope that resolves the name wins.
					if (!(parent is BindableObject bindable))
						continue;
					var scope = NameScope.GetNameScope(bindable);
					var value = scope?.FindByName(name);
					if (value != null)
						return value;
				}
				throw new XamlParseException($"Can not find the object referenced by `{name}`");
			}
		}
	}
}
