/*
 * Builds the list cell for each question row: an optional section header above a framed line that
 * shows the question and its text answer. The template lambda runs once per cell the list creates,
 * so each cell gets its own control tree. Text, visibility and colours bind to the row item, which
 * is the cell's BindingContext. Commands are reached through MainListView's BindingContext and
 * receive the row item as their parameter. Every style and converter is looked up by key in this
 * page's Resources, so those keys must be present when a cell is built.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Questionnaire.Core.ViewModels;
using DataTemplate = Xamarin.Forms.DataTemplate;
using SignaturePad.Forms;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.Converters;
using Syncfusion.XForms.ComboBox;
using Android.Content.Res;
using WebServiceHelper.Model;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {
        /// <summary>
        /// The list calls the returned template's factory for every cell it needs, so nothing built
        /// inside the lambda is shared between rows; only the Resources entries are common.
        /// </summary>
        protected override DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid_base = new Grid
                {
                    Style = (Style)this.Resources["CellGridStyle"],
                    BackgroundColor = Color.White
                };

                var stck_parent = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0)
                };

                var grid_header = new Grid
                {
                    Style = (Style)this.Resources["QuestionHeaderStyle"]
                };

                // Rows with DisplaySectionHeader false still build the header controls but hide
                // them, so the frame below sits at the top of the cell.
                grid_header.SetBinding(Grid.IsVisibleProperty, new Binding("DisplaySectionHeader"));

                // The converter is fetched with "as", so a resource of another type gives a null
                // converter and the raw SectionNA value reaches BackgroundColor unchanged.
                grid_header.SetBinding(BackgroundColorProperty, new Binding("SectionNA", BindingMode.Default, this.Resources["SectionNABGColorConverter"] as IValueConverter));

                // Column 0 takes all width left after columns 1 and 2, which size themselves to
                // the two icon buttons; the header label is never given a column and so stays in
                // column 0.
                grid_header.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
                grid_header.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                grid_header.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });


                var lbl_section_header = new Label
                {
                    Style = (Style)this.Resources["HeaderLabelStyle"],
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(0, 3, 0, 0),
                };

                var tpg_section_label = new TapGestureRecognizer();
                // The cell's BindingContext is the row item, so the page-level command is reached
                // through the list's own BindingContext; the "." parameter passes the tapped row
                // item to it.
                tpg_section_label.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SectionLabelCommand", source: MainListView));
                tpg_section_label.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                lbl_section_header.SetBinding(Label.TextProperty, new Binding("SectionHeader"));
                lbl_section_header.GestureRecognizers.Add(tpg_section_label);

                grid_header.Children.Add(lbl_section_header);

                var img_add = new ImageButton
                {
                    Style = (Style)this.Resources["ButtonIconStyle"]
                };

                // The same SectionNA flag drives this icon through a converter and the header
                // background above, so both change together when the flag changes.
                var img_add_source_binding = new Binding("SectionNA", BindingMode.Default, this.Resources["NAImageConverter"] as IValueConverter);
                img_add.SetBinding(ImageButton.SourceProperty, img_add_source_binding);
                // Like the label tap, the toggle command lives on the list's BindingContext and
                // gets the row item, so the view model knows which section to change.
                img_add.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ChangeSectionNACommand", source: MainListView));
                img_add.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

                grid_header.Children.Add(img_add);
                // Setting the column after Add still takes effect because the Grid reads the
                // attached column value when it lays out its children.
                Grid.SetColumn(img_add, 1);

                var img_edit = new ImageButton
                {
                    Source = "edit.png",
                    Style = (Style)this.Resources["ButtonIconStyle"]
                };

                img_edit.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.EditSectionCommand", source: MainListView));
                img_edit.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

                grid_header.Children.Add(img_edit);
                Grid.SetColumn(img_edit, 2);

                stck_parent.Children.Add(grid_header);

                var frm_item_parent = new Frame
                {
                    Style = (Style)this.Resources["ItemFrameStyle"]
                };

                // This hides only the question frame; the header above follows
                // DisplaySectionHeader on its own, so a section can show its header with its
                // questions collapsed.
                frm_item_parent.SetBinding(ContentView.IsVisibleProperty, new Binding("ShowSection"));

                var stck_item_base = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.White
                };

                var grid_item_base = new Grid
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };

                // Columns 0 and 1 hold no child, so together they give the answer line a fixed
                // left indent of 38 units before the star column.
                grid_item_base.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("30") });
                grid_item_base.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("8") });
                grid_item_base.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });

                var stck_item_horizontal = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetColumn(stck_item_horizontal, 2);

                var lbl_item_header = new Label
                {
                    Style = (Style)this.Resources["LabelWithThemeStyle"]
                };
                lbl_item_header.SetBinding(Label.TextProperty, new Binding("Question"));
                stck_item_horizontal.Children.Add(lbl_item_header);

                // The 15-unit left margin keeps the answer apart from the question within the same
                // horizontal row.
                var lbl_item_answer = new Label
                {
                    Style = (Style)this.Resources["LabelWithThemeStyle"],
                    Margin = new Thickness(15, 0, 0, 0)
                };
                lbl_item_answer.SetBinding(Label.TextProperty, new Binding("TextValue"));
                stck_item_horizontal.Children.Add(lbl_item_answer);

                grid_item_base.Children.Add(stck_item_horizontal);

                stck_item_base.Children.Add(grid_item_base);

                frm_item_parent.Content = stck_item_base;

                stck_parent.Children.Add(frm_item_parent);

                grid_base.Children.Add(stck_parent);

                // Returning a ViewCell wraps the whole tree as the root view the list shows for
                // this row.
                return new ViewCell { View = grid_base };
            });
        }
    }
}
