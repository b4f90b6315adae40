/*
 * Builds in code the list cell for a question whose answer is free text. The cell holds a section
 * header, the question row with a not-applicable toggle, the answer text, a confirm button group
 * and a strip of icon buttons. Data bindings resolve against the cell's own item, while every
 * command binding goes through the BindingContext of the page's "MainListView", so commands sit on
 * one shared context and get the item as their parameter. Styles and converters come from
 * FindResource, which throws if a key is missing, so each key used here must be defined somewhere.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Questionnaire.Core.CustomControls;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionInteractivePage : BasePage<Questionnaire.Core.ViewModels.QuestionInteractiveViewModel> {
private sealed partial class EditorAnswerItemTemplateLoader {
/// <summary>
/// Creates a new visual tree on each call and returns it as a ViewCell. The nesting is: cellGrid
/// holds cellStack, which holds the section header and then itemFrame; inside the frame, itemStack
/// holds itemGrid, which splits into the question area and the icon strip.
/// </summary>
internal object LoadDataTemplate()
{
// Looked up once and reused as the Source of every command binding below, so paths like
// "BindingContext.X" read the list's context rather than the row item's.
var mainListView = root.FindByName<object>("MainListView");

var cellGrid = new Grid();
// Casting the result means a resource of the wrong type fails with InvalidCastException, and a
// missing key fails with KeyNotFoundException from FindResource.
cellGrid.Style = (Style)FindResource("CellGridStyle");
cellGrid.BackgroundColor = Color.White;

var cellStack = new StackLayout();
cellStack.VerticalOptions = LayoutOptions.Fill;
cellStack.Padding = new Thickness(0d);

var sectionHeaderGrid = new Grid();
sectionHeaderGrid.Style = (Style)FindResource("QuestionHeaderStyle");
// Every item carries its own header, and the item's DisplaySectionHeader value decides whether it
// shows. Its colour comes from SectionNA through a converter.
sectionHeaderGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
sectionHeaderGrid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SectionNA", converter: (IValueConverter)FindResource("SectionNABGColorConverter")));
// The label takes the star column, and the not-applicable and edit buttons each take an auto
// column to its right.
sectionHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
sectionHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
sectionHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

var sectionLabel = new Label();
Grid.SetColumn(sectionLabel, 0);
sectionLabel.SetBinding(Label.TextProperty, new Binding("SectionHeader"));
sectionLabel.Style = (Style)FindResource("HeaderLabelStyle");
sectionLabel.BackgroundColor = Color.Transparent;
sectionLabel.Padding = new Thickness(0d, 3d, 0d, 0d);
var sectionLabelTap = new TapGestureRecognizer();
sectionLabelTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SectionLabelCommand", source: mainListView));
// The "." path passes the row item itself as the parameter, so the shared command knows which
// section was tapped.
sectionLabelTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
sectionLabel.GestureRecognizers.Add(sectionLabelTap);
sectionHeaderGrid.Children.Add(sectionLabel);

var sectionNAButton = new ImageButton();
Grid.SetColumn(sectionNAButton, 1);
sectionNAButton.SetBinding(ImageButton.SourceProperty, new Binding("SectionNA", converter: (IValueConverter)FindResource("NAImageConverter")));
sectionNAButton.Style = (Style)FindResource("ButtonIconStyle");
sectionNAButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ChangeSectionNACommand", source: mainListView));
sectionNAButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
sectionHeaderGrid.Children.Add(sectionNAButton);

var editSectionButton = new ImageButton();
Grid.SetColumn(editSectionButton, 2);
editSectionButton.Source = "edit.png";
editSectionButton.Style = (Style)FindResource("ButtonIconStyle");
editSectionButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.EditSectionCommand", source: mainListView));
editSectionButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
sectionHeaderGrid.Children.Add(editSectionButton);

cellStack.Children.Add(sectionHeaderGrid);

var itemFrame = new Frame();
itemFrame.Style = (Style)FindResource("ItemFrameStyle");
// The frame's padding is bound to FrameBorderWidth and its background to FrameBorderColor. The
// white itemStack inside covers the rest, so the padding shows as a coloured border; a width of 2
// gives a 2-unit band of FrameBorderColor around white content.
itemFrame.SetBinding(Layout.PaddingProperty, new Binding("FrameBorderWidth"));
itemFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FrameBorderColor"));
// ShowSection hides the whole question body, while the header above stays under its own binding.
itemFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowSection"));

var itemStack = new StackLayout();
itemStack.Margin = new Thickness(0d);
itemStack.Padding = new Thickness(0d);
itemStack.BackgroundColor = Color.White;

var itemGrid = new Grid();
itemGrid.Margin = new Thickness(0d);
itemGrid.Padding = new Thickness(0d);
// The question area gets the star column, so it shrinks to leave room for the auto-sized icon
// strip on the right.
itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

var questionGrid = new Grid();
Grid.SetColumn(questionGrid, 0);
questionGrid.Padding = new Thickness(0d);
questionGrid.Margin = new Thickness(0d);
questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
// Columns are the not-applicable button (auto), a fixed 8-unit coloured bar, and the text (star).
// Rows are the question, the entered answer and the confirm group.
questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8d) });
questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

var questionNAButton = new ImageButton();
Grid.SetRow(questionNAButton, 0);
Grid.SetColumn(questionNAButton, 0);
// Same image converter as the section button, but fed from the item's own NotApplicable value.
questionNAButton.SetBinding(ImageButton.SourceProperty, new Binding("NotApplicable", converter: (IValueConverter)FindResource("NAImageConverter")));
questionNAButton.Style = (Style)FindResource("ButtonIcon28Style");
questionNAButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ChangeNACommand", source: mainListView));
questionNAButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
questionNAButton.VerticalOptions = LayoutOptions.Start;
questionGrid.Children.Add(questionNAButton);

var questionBar = new StackLayout();
Grid.SetRow(questionBar, 0);
Grid.SetColumn(questionBar, 1);
// The bar has no content, so only its bound background colour shows, as an 8-wide stripe beside
// the question text.
questionBar.SetBinding(VisualElement.BackgroundColorProperty, new Binding("QuestionBarBackground"));
questionGrid.Children.Add(questionBar);

var questionLabel = new Label();
Grid.SetRow(questionLabel, 0);
Grid.SetColumn(questionLabel, 2);
questionLabel.SetBinding(Label.TextProperty, new Binding("Question"));
questionLabel.Style = (Style)FindResource("LabelWithThemeStyle");
var questionLabelTap = new TapGestureRecognizer();
// A tap raises both the page's Tapped handler and the bound QuestionLabelCommand. The handler is
// attached again for every cell this method builds.
questionLabelTap.Tapped += root.TapGestureRecognizer_Tapped;
questionLabelTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.QuestionLabelCommand", source: mainListView));
questionLabelTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
questionLabel.GestureRecognizers.Add(questionLabelTap);
questionGrid.Children.Add(questionLabel);

var editorAnswerLabel = new Label();
Grid.SetRow(editorAnswerLabel, 1);
Grid.SetColumn(editorAnswerLabel, 2);
editorAnswerLabel.SetBinding(Label.TextProperty, new Binding("EditorText"));
editorAnswerLabel.Style = (Style)FindResource("LabelWithThemeStyle");
// The answer text is shown only when ShowEditorAnswer is true; otherwise row 1 takes no visible
// space.
editorAnswerLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowEditorAnswer"));
questionGrid.Children.Add(editorAnswerLabel);

var confirmStack = new StackLayout();
Grid.SetRow(confirmStack, 2);
Grid.SetColumn(confirmStack, 0);
// Spanning all three columns lets the button group start under the not-applicable button instead
// of being squeezed into the text column.
Grid.SetColumnSpan(confirmStack, 3);
confirmStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("ConfirmDefAnswer"));

var confirmButtonGroup = new BindableButtonGroup();
confirmButtonGroup.SetBinding(BindableButtonGroup.RadioOrientationProperty, new Binding("RadioOrientation"));
confirmButtonGroup.MinimumWidth = 140;
confirmButtonGroup.SetValue(BindableButtonGroup.UnansweredItemsDelimitedProperty, "0");
confirmButtonGroup.SetValue(BindableButtonGroup.UnansweredSelectedBackgroundColorProperty, Color.FromHex("#FFDF75"));
confirmButtonGroup.SetValue(BindableButtonGroup.SelectedBackgroundColorProperty, Color.FromHex("#B8E0B4"));
confirmButtonGroup.SetValue(BindableButtonGroup.UnselectedBackgroundColorProperty, Color.Silver);
confirmButtonGroup.SetValue(BindableButtonGroup.SelectedLabelColorProperty, Color.Black);
confirmButtonGroup.SetValue(BindableButtonGroup.UnselectedLabelColorProperty, Color.Black);
// TwoWay writes the user's choice back to ConfirmAnswerSelIndex on the item, and changes to that
// value from the item move the selection in the group.
confirmButtonGroup.SetBinding(BindableButtonGroup.SelectedIndexProperty, new Binding("ConfirmAnswerSelIndex", BindingMode.TwoWay));
confirmButtonGroup.VerticalOptions = LayoutOptions.Start;
// The choices come from the item, so each question can offer its own confirm options.
confirmButtonGroup.SetBinding(BindableButtonGroup.ItemsSourceProperty, new Binding("ConfirmChoices"));
confirmStack.Children.Add(confirmButtonGroup);
questionGrid.Children.Add(confirmStack);

itemGrid.Children.Add(questionGrid);

var iconGrid = new Grid();
Grid.SetColumn(iconGrid, 1);
iconGrid.Padding = new Thickness(0d);
iconGrid.Margin = new Thickness(0d);
iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
// One fixed 26-unit row holds five auto columns, in order: required, failed reason, notes, image
// and quick photo.
iconGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26d) });

var requiredButton = new ImageButton();
Grid.SetColumn(requiredButton, 0);
// This button has no command, so it only signals state: it shows only for Mandatory items, and its
// icon comes from Incomplete through a converter.
requiredButton.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete", converter: (IValueConverter)FindResource("RequiredControlIconConverter")));
requiredButton.Style = (Style)FindResource("ButtonIconStyle");
requiredButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Mandatory"));
iconGrid.Children.Add(requiredButton);

var failedReasonButton = new ImageButton();
Grid.SetColumn(failedReasonButton, 1);
// The failed-reason, notes and image buttons take their icon file from the item, so the icon can
// reflect each item's state.
failedReasonButton.SetBinding(ImageButton.SourceProperty, new Binding("FailedImageFile"));
failedReasonButton.Style = (Style)FindResource("ButtonIconStyle");
failedReasonButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.GotoFailedReasonCommand", source: mainListView));
failedReasonButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
iconGrid.Children.Add(failedReasonButton);

var notesButton = new ImageButton();
Grid.SetColumn(notesButton, 2);
notesButton.SetBinding(ImageButton.SourceProperty, new Binding("NoteImageFile"));
notesButton.Style = (Style)FindResource("ButtonIconStyle");
notesButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.GotoNotesCommand", source: mainListView));
notesButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
iconGrid.Children.Add(notesButton);

var imageButton = new ImageButton();
Grid.SetColumn(imageButton, 3);
imageButton.SetBinding(ImageButton.SourceProperty, new Binding("CameraImageFile"));
imageButton.Style = (Style)FindResource("ButtonIconStyle");
imageButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.GotoImageCommand", source: mainListView));
imageButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
iconGrid.Children.Add(imageButton);

var quickPhotoButton = new ImageButton();
Grid.SetColumn(quickPhotoButton, 4);
// Unlike its neighbours, this icon is fixed and does not change per item.
quickPhotoButton.Source = "cameraflash.png";
quickPhotoButton.Style = (Style)FindResource("ButtonIconStyle");
quickPhotoButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.QuickPhotoCommand", source: mainListView));
quickPhotoButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
iconGrid.Children.Add(quickPhotoButton);

itemGrid.Children.Add(iconGrid);
itemStack.Children.Add(itemGrid);
itemFrame.Content = itemStack;
cellStack.Children.Add(itemFrame);
cellGrid.Children.Add(cellStack);

// The grid is wrapped in a ViewCell because the list expects cells, and the method returns it
// typed as object.
var cell = new ViewCell();
cell.View = cellGrid;
return cell;
}

/// <summary>
/// Checks each entry of parentValues in the order the collection yields them and returns the first
/// value found. Entries that are not a VisualElement are skipped. If "ButtonIconStyle" exists on a
/// parent and also in the application resources, the parent's value wins.
/// </summary>
private object FindResource(string key)
{
foreach (var parent in parentValues)
{
if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value))
return value;
}
// The application dictionary is the fallback, and it is checked only when an Application instance
// exists.
if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
return appValue;
// A missing key stops the whole cell from being built; no default value is returned.
throw new KeyNotFoundException($"StaticResource not found for key {key}");
}
}
}
}
