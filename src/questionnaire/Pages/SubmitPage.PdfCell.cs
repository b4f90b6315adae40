/*
 * Builds the row template for the submit page's list, in code. Each row is a frame around a white
 * grid. The grid holds an optional section header above a three-column line: question text, an
 * action image button and a required-status icon. Nearly every varying property is bound to the
 * row's item. The action button's command instead comes from the list view's binding context. A
 * new view tree is built each time the template is instantiated.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Questionnaire.Core.ViewModels;
using Syncfusion.XForms.ProgressBar;
using Syncfusion.ListView.XForms;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubmitPage : BasePage<SubmitViewModel>
    {
        protected override DataTemplate LoadDataTemplate() 
		{
			return new DataTemplate(() =>
			{
				var cellGrid = new Grid
				{
					Style= (Style)Application.Current.Resources["CellGridStyle"],
					BackgroundColor = Color.White
				};

				var outerLayout = new StackLayout
				{
					VerticalOptions = LayoutOptions.Fill
				};

				var contentLayout = new StackLayout
				{
					Orientation = StackOrientation.Vertical
				};

				var SectionHeaderLayout = new StackLayout
				{
					Style= (Style)Application.Current.Resources["QuestionHeaderStyle"],
				};
				// Header visibility follows the item's DisplaySectionHeader value, so rows where
				// it is false show only the question line.
				SectionHeaderLayout.SetBinding(StackLayout.IsVisibleProperty, new Binding("DisplaySectionHeader"));
				var sectionHeaderLabel = new Label 
				{
					Style= (Style)Application.Current.Resources["HeaderLabelStyle"],
				};
				sectionHeaderLabel.SetBinding(Label.TextProperty, new Binding("SectionHeader"));
				SectionHeaderLayout.Children.Add(sectionHeaderLabel);
				contentLayout.Children.Add(SectionHeaderLayout);
				// Cell grid
				var cellTableGrid = new Grid
				{ 
					Style= (Style)Application.Current.Resources["NoPaddingCellGridStyle"]
				};

				// The star column takes all width the two auto columns leave, so the icons size to
				// their content and sit at the right edge.
				cellTableGrid.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = new GridLength(1, GridUnitType.Star)
				});
				
				cellTableGrid.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = GridLength.Auto
				});

				cellTableGrid.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = GridLength.Auto
				});
				
				var questionLabel = new Label {};
				questionLabel.SetValue(Grid.ColumnProperty, 0);
				questionLabel.SetBinding(Label.TextProperty, new Binding("Question"));
				questionLabel.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
				cellTableGrid.Children.Add(questionLabel);

				var addButton = new ImageButton 
				{
				    Style= (Style)Application.Current.Resources["ButtonIconStyle"]
				};
				addButton.SetValue(Grid.ColumnProperty, 1);
				addButton.SetBinding(ImageButton.SourceProperty, new Binding("CanvasImageFile"));
				// With MainListView as source, the path resolves against the list view's binding
				// context, not the row item the cell is bound to.
				addButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.GotoPdfCommand", source: MainListView));
				// Binding "." passes the whole row item as the parameter, telling the command
				// which question was tapped.
				addButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
				cellTableGrid.Children.Add(addButton);

				var requiredField = new ImageButton
				{
				    Style= (Style)Application.Current.Resources["ButtonIconStyle"]
				};
				requiredField.SetValue(Grid.ColumnProperty, 2);
				// The icon image comes from converting Incomplete through the converter resource,
				// and the icon shows only when Mandatory is true.
				requiredField.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete", converter: (IValueConverter)Application.Current.Resources["RequiredControlIconConverter"]));
				requiredField.SetBinding(ImageButton.IsVisibleProperty, new Binding("Mandatory"));
				cellTableGrid.Children.Add(requiredField);

				contentLayout.Children.Add(cellTableGrid);
				outerLayout.Children.Add(contentLayout);
				cellGrid.Children.Add(outerLayout);

				var itemFrame = new Frame
				{
					Style = (Style)Application.Current.Resources["ItemFrameStyle"],
					Content = cellGrid
				};
				// The padding lets the frame's background show around the white grid as a border,
				// with FrameBorderWidth as its thickness and FrameBorderColor as its colour.
				itemFrame.SetBinding(Frame.PaddingProperty, new Binding("FrameBorderWidth"));
				itemFrame.SetBinding(Frame.BackgroundColorProperty, new Binding("FrameBorderColor"));

				return new ViewCell
				{
					View = itemFrame
				};
			});
		}
    }
}
