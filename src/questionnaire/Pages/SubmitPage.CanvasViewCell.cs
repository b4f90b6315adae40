/*
 * Builds the item template for the page's list. Each item becomes a ViewCell holding a frame that
 * wraps an optional section header and a row of question text, a canvas image button and a
 * required-field icon. Every binding reads the item, except the image button's command, which is
 * taken from the list view's binding context and receives the item as its parameter. Styles and
 * the converter are looked up by key in the application resources each time a cell is built.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Questionnaire.Core.ViewModels;
using Syncfusion.ListView.XForms;
namespace Questionnaire.Core.Pages
{
    public partial class SubmitPage : BasePage<SubmitViewModel>
    {
        DataTemplate LoadDataTemplate()
        {
            // The factory runs once for each cell the list creates, so each cell gets its own
            // control tree and bindings.
            return
            new DataTemplate(() =>
            {
                var itemFrame = new Frame
                {
                    Style = (Style)Application.Current.Resources["ItemFrameStyle"]
                };
                // The frame's padding and background color come from the item, and the white grid
                // inside covers the rest. The frame color therefore shows only as a rim whose
                // width is FrameBorderWidth.
                itemFrame.SetBinding(Frame.PaddingProperty, "FrameBorderWidth");
                itemFrame.SetBinding(Frame.BackgroundColorProperty, "FrameBorderColor");
                var grid = new Grid { Style = (Style)Application.Current.Resources["CellGridStyle"], BackgroundColor = Color.White };
                var outerStackLayout = new StackLayout { VerticalOptions = LayoutOptions.Fill };
                var stackLayout = new StackLayout { Orientation = StackOrientation.Vertical };
                var sectionStackLayout = new StackLayout();
                // The header block and its label are shown only when the item's
                // DisplaySectionHeader is true.
                sectionStackLayout.SetBinding(StackLayout.IsVisibleProperty, "DisplaySectionHeader");
                sectionStackLayout.Style = (Style)Application.Current.Resources["QuestionHeaderStyle"];
                var sectionLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["HeaderLabelStyle"]
                };
                sectionLabel.SetBinding(Label.TextProperty, "SectionHeader");
                sectionStackLayout.Children.Add(sectionLabel);
                stackLayout.Children.Add(sectionStackLayout);
                var gridCell = new Grid { Style = (Style)Application.Current.Resources["NoPaddingCellGridStyle"] };
                // The first column is star-sized and the two icon columns are auto-sized. The
                // icons keep their natural width at the right, and the question text gets whatever
                // width is left.
                gridCell.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridCell.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });
                gridCell.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });
                var questionText = new Label();
                questionText.SetBinding(Label.TextProperty, "Question");
                questionText.SetValue(Grid.ColumnProperty, 0);
                questionText.FontAttributes = FontAttributes.Bold;
                gridCell.Children.Add(questionText);
                var btnAddImage = new ImageButton
                {
                    Style = (Style)Application.Current.Resources["ButtonIconStyle"]
                };
                btnAddImage.SetBinding(ImageButton.SourceProperty, "CanvasImageFile");
                btnAddImage.SetValue(Grid.ColumnProperty, 1);
                // The source is MainListView, so the path reaches the page's view model rather
                // than the cell's item. The item has no GotoCanvasViewCommand of its own.
                btnAddImage.SetBinding(ImageButton.CommandProperty, new Binding { Source = MainListView, Path = "BindingContext.GotoCanvasViewCommand" });
                // The "." path passes the whole bound item to the command as its parameter.
                btnAddImage.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                gridCell.Children.Add(btnAddImage);

                var btnIncomplete = new ImageButton
                {
                    Style = (Style)Application.Current.Resources["ButtonIconStyle"]
                };
                btnIncomplete.SetValue(Grid.ColumnProperty, 2);
                // The converter turns the item's Incomplete value into the icon source. Visibility
                // follows Mandatory, so only mandatory questions show this icon.
                btnIncomplete.SetBinding(ImageButton.SourceProperty, new Binding { Converter = (Xamarin.Forms.IValueConverter)Application.Current.Resources["RequiredControlIconConverter"], Path = "Incomplete" });
                btnIncomplete.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");
                gridCell.Children.Add(btnIncomplete);

                stackLayout.Children.Add(gridCell);
                outerStackLayout.Children.Add(stackLayout);
                grid.Children.Add(outerStackLayout);
                itemFrame.Content = grid;
                return new ViewCell { View = itemFrame };
            });
        }
    }
}
