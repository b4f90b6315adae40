/*
 * Builds in code the list cell that shows one submitted answer: a section header that can be
 * hidden, the bold question, and the answer as a link label, nested in stack layouts inside a
 * styled grid and frame. Every view binds to a property of the cell's binding context. Styles and
 * converters are looked up by key, first in the resources of elements in parentValues, then in the
 * application resources. A missing key throws.
 */
namespace Questionnaire.Core.Pages
{
	public partial class SubmitPage : BasePage<Questionnaire.Core.ViewModels.SubmitViewModel>
	{
		private sealed partial class AnswerCellTemplate
		{
			/// <summary>
			/// Views are built inner first and then added to their containers, so each call returns
			/// a fresh, fully assembled ViewCell.
			/// </summary>
			internal object LoadDataTemplate()
			{
				global::Xamarin.Forms.Label sectionHeaderLabel = new global::Xamarin.Forms.Label();
				sectionHeaderLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("SectionHeader"));
				sectionHeaderLabel.Style = (global::Xamarin.Forms.Style)FindResource("HeaderLabelStyle");

				global::Xamarin.Forms.StackLayout sectionHeaderLayout = new global::Xamarin.Forms.StackLayout();
				// When DisplaySectionHeader is false, the whole header stack is hidden, not just
				// its label, so its styled spacing disappears too.
				sectionHeaderLayout.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding("DisplaySectionHeader"));
				sectionHeaderLayout.Style = (global::Xamarin.Forms.Style)FindResource("QuestionHeaderStyle");
				sectionHeaderLayout.Children.Add(sectionHeaderLabel);

				global::Xamarin.Forms.Label questionLabel = new global::Xamarin.Forms.Label();
				questionLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("Question"));
				questionLabel.FontAttributes = global::Xamarin.Forms.FontAttributes.Bold;

				global::Questionnaire.Core.CustomControls.HyperlinkLabel answerLabel = new global::Questionnaire.Core.CustomControls.HyperlinkLabel();
				// Both bindings on this label read the same TextValue, and the two converters
				// split it. One gives the shown text and the other gives UrlProperty, so a single
				// answer string provides both the caption and the link.
				answerLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("TextValue", converter: (global::Xamarin.Forms.IValueConverter)FindResource("HyperlinkDisplayTextConverter")));
				answerLabel.SetBinding(global::Questionnaire.Core.CustomControls.HyperlinkLabel.UrlProperty, new global::Xamarin.Forms.Binding("TextValue", converter: (global::Xamarin.Forms.IValueConverter)FindResource("HyperlinkUrlConverter")));
				answerLabel.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.StartAndExpand;

				global::Xamarin.Forms.StackLayout answerLayout = new global::Xamarin.Forms.StackLayout();
				answerLayout.Orientation = global::Xamarin.Forms.StackOrientation.Horizontal;
				answerLayout.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.StartAndExpand;
				answerLayout.Children.Add(questionLabel);
				answerLayout.Children.Add(answerLabel);

				global::Xamarin.Forms.StackLayout contentLayout = new global::Xamarin.Forms.StackLayout();
				contentLayout.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Fill;
				contentLayout.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Start;
				contentLayout.Children.Add(sectionHeaderLayout);
				contentLayout.Children.Add(answerLayout);

				global::Xamarin.Forms.Grid cellGrid = new global::Xamarin.Forms.Grid();
				cellGrid.Style = (global::Xamarin.Forms.Style)FindResource("CellGridStyle");
				cellGrid.Children.Add(contentLayout);

				global::Xamarin.Forms.Frame itemFrame = new global::Xamarin.Forms.Frame();
				itemFrame.Style = (global::Xamarin.Forms.Style)FindResource("ItemFrameStyle");
				itemFrame.Content = cellGrid;

				global::Xamarin.Forms.ViewCell cell = new global::Xamarin.Forms.ViewCell();
				cell.View = itemFrame;
				return cell;
			}

			/// <summary>
			/// Resolves a key the way a StaticResource lookup would, but by hand.
			/// </summary>
			private object FindResource(string key)
			{
				if (parentValues != null)
				{
					foreach (object parent in parentValues)
					{
						global::Xamarin.Forms.VisualElement element = parent as global::Xamarin.Forms.VisualElement;
						object value;
						// Entries that are not VisualElements or have no Resources are skipped.
						// The first match in enumeration order wins, so earlier entries shadow
						// later ones and the application.
						if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out value))
						{
							return value;
						}
					}
				}
				object applicationValue;
				if (global::Xamarin.Forms.Application.Current != null && global::Xamarin.Forms.Application.Current.Resources != null && global::Xamarin.Forms.Application.Current.Resources.TryGetValue(key, out applicationValue))
				{
					return applicationValue;
				}
				// The exception is thrown while the cell is being built, so a misspelled or
				// unregistered key fails as soon as the template loads.
				throw new global::System.Collections.Generic.KeyNotFoundException("StaticResource not found for key " + key);
			}
		}
	}
}
