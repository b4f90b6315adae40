/*
 * Builds, in code, the list cell for a radio-choice question. The cell is a bordered frame holding
 * an optional section header, the question text with a row of status and action icons, and an
 * expandable answer area with a button group and a comment entry. Most values are bound to the row
 * item, while commands and the enabled state are read through the object named MainListView, found
 * by LookupReference. Styles and converters are fetched by key through LookupStaticResource, which
 * walks parentValues and then the application resources. Both lookups throw KeyNotFoundException
 * when nothing matches, so every key used here and the list view must be reachable before
 * LoadDataTemplate runs.
 */
namespace Questionnaire.Core.Pages {
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Questionnaire.Core.Behaviors;
    using Questionnaire.Core.CustomControls;
    
    
    public partial class CustomDataTemplate : global::Xamarin.Forms.ResourceDictionary {
        
        private sealed partial class RadioControlTemplateLoader {
            
            /// <summary>
            /// Each call builds a new view tree and returns it as an object. The tree is assembled
            /// from the inside out and attached to the cell only at the end. A missing style,
            /// converter or MainListView reference makes the call throw part-way through.
            /// </summary>
            internal object LoadDataTemplate() {
                global::Xamarin.Forms.ViewCell 
                	viewCell = new global::Xamarin.Forms.ViewCell();
                // A new NameScope is created for each cell and attached to it, so the cell does
                // not share a scope with other cells.
                global::Xamarin.Forms.Internals.INameScope 
                	nameScope = new global::Xamarin.Forms.Internals.NameScope();
                global::Xamarin.Forms.Internals.NameScope.SetNameScope(viewCell, nameScope);
                
                global::Xamarin.Forms.Frame 
                	mainWrapperFrame = new global::Xamarin.Forms.Frame();
                // The frame's padding is bound to FrameBorderWidth and its background to
                // FrameBorderColor. The inner grid is painted white, so only the padding strip
                // shows the frame colour and it reads as a border. For example, a uniform
                // FrameBorderWidth of 2 leaves a 2-unit coloured edge on every side.
                mainWrapperFrame.Style = (Style)LookupStaticResource("ItemFrameStyle");
                mainWrapperFrame.SetBinding(Layout.PaddingProperty, new Binding("FrameBorderWidth"));
                mainWrapperFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FrameBorderColor"));
                
                global::Xamarin.Forms.Grid 
                	mainLayout = new global::Xamarin.Forms.Grid();
                mainLayout.Style = (Style)LookupStaticResource("CellGridStyle");
                mainLayout.BackgroundColor = Color.White;
                
                global::Xamarin.Forms.StackLayout 
                	stackLayout = new global::Xamarin.Forms.StackLayout();
                stackLayout.VerticalOptions = LayoutOptions.Fill;
                
                StackLayout contentLayout = new StackLayout();
                contentLayout.Orientation = StackOrientation.Vertical;
                
                StackLayout sectionHeaderLayout = new StackLayout();
                // The section header is hidden unless the item's DisplaySectionHeader is true, and
                // its label text comes from SectionHeader.
                sectionHeaderLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
                sectionHeaderLayout.Style = (Style)LookupStaticResource("QuestionHeaderStyle");
                
                Label sectionHeaderLabel = new Label();
                sectionHeaderLabel.SetBinding(Label.TextProperty, new Binding("SectionHeader"));
                sectionHeaderLabel.Style = (Style)LookupStaticResource("HeaderLabelStyle");
                sectionHeaderLayout.Children.Add(sectionHeaderLabel);
                contentLayout.Children.Add(sectionHeaderLayout);
                
                StackLayout questionLayout = new StackLayout();
                
                Grid questionGrid = new Grid();
                questionGrid.Style = (Style)LookupStaticResource("NoPaddingCellGridStyle");
                questionGrid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("QuestionBackground"));
                // The star column gives the question text all the width the icons leave over. The
                // Auto column sizes to the icon grid placed in column 1.
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                
                Label questionLabel = new Label();
                Grid.SetColumn(questionLabel, 0);
                questionLabel.SetBinding(Label.TextProperty, new Binding("Question"));
                questionLabel.FontAttributes = FontAttributes.Bold;
                TapGestureRecognizer questionTapGesture = new TapGestureRecognizer();
                // The binding source is the MainListView element, and the path climbs to its
                // parent's BindingContext, so the command comes from the page-level object rather
                // than from the row item. The parameter binding "." passes the row item itself.
                // The failed, notes, camera and save buttons use the same pattern.
                questionTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("Parent.BindingContext.QuestionLabelCommand", source: LookupReference("MainListView")));
                questionTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                questionLabel.GestureRecognizers.Add(questionTapGesture);
                questionGrid.Children.Add(questionLabel);
                
                Grid iconGrid = new Grid();
                Grid.SetColumn(iconGrid, 1);
                iconGrid.Style = (Style)LookupStaticResource("NoPaddingCellGridStyle");
                // There are five Auto columns, one for each icon button in columns 0 to 4. The
                // single row is fixed at 26 units high, which limits the icon height.
                iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                iconGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });
                
                Button requiredButton = new Button();
                Grid.SetColumn(requiredButton, 0);
                // The required icon's image is derived from Incomplete through
                // RequiredControlIconConverter, and the button is visible only when Mandatory is
                // true.
                requiredButton.SetBinding(Button.ImageProperty, new Binding("Incomplete", converter: (IValueConverter)LookupStaticResource("RequiredControlIconConverter")));
                requiredButton.Style = (Style)LookupStaticResource("ButtonImageStyle");
                requiredButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Mandatory"));
                iconGrid.Children.Add(requiredButton);
                
                Button notApplicableButton = new Button();
                Grid.SetColumn(notApplicableButton, 1);
                // The not-applicable icon is a fixed image converted from a file name and has no
                // command. Only its visibility is bound, to NotApplicable.
                notApplicableButton.SetValue(Button.ImageProperty, (FileImageSource)"NA.png");
                notApplicableButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("NotApplicable"));
                notApplicableButton.Style = (Style)LookupStaticResource("ButtonImageStyle");
                iconGrid.Children.Add(notApplicableButton);
                
                Button failedButton = new Button();
                Grid.SetColumn(failedButton, 2);
                // The failed icon takes its image file name directly from the item and runs
                // GotoFailedReasonCommand for that item.
                failedButton.SetBinding(Button.ImageProperty, new Binding("FailedImageFile"));
                failedButton.Style = (Style)LookupStaticResource("ButtonImageStyle");
                failedButton.SetBinding(Button.CommandProperty, new Binding("Parent.BindingContext.GotoFailedReasonCommand", source: LookupReference("MainListView")));
                failedButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(failedButton);
                
                Button notesButton = new Button();
                Grid.SetColumn(notesButton, 3);
                // The notes and camera icons repeat the failed icon's pattern. Notes uses
                // NoteImageFile with GotoNotesCommand, and camera uses CameraImageFile with
                // GotoImageCommand.
                notesButton.SetBinding(Button.ImageProperty, new Binding("NoteImageFile"));
                notesButton.Style = (Style)LookupStaticResource("ButtonImageStyle");
                notesButton.SetBinding(Button.CommandProperty, new Binding("Parent.BindingContext.GotoNotesCommand", source: LookupReference("MainListView")));
                notesButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(notesButton);
                
                Button cameraButton = new Button();
                Grid.SetColumn(cameraButton, 4);
                cameraButton.SetBinding(Button.ImageProperty, new Binding("CameraImageFile"));
                cameraButton.Style = (Style)LookupStaticResource("ButtonImageStyle");
                cameraButton.SetBinding(Button.CommandProperty, new Binding("Parent.BindingContext.GotoImageCommand", source: LookupReference("MainListView")));
                cameraButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(cameraButton);
                
                questionGrid.Children.Add(iconGrid);
                questionLayout.Children.Add(questionGrid);
                contentLayout.Children.Add(questionLayout);
                
                StackLayout answerLayout = new StackLayout();
                // The whole answer area, both choices and comment, is visible only while
                // IsExpanded is true. A collapsed row shows just the header and the question.
                answerLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpanded"));
                
                Grid answerGrid = new Grid();
                Grid.SetColumn(answerGrid, 1);
                answerGrid.Style = (Style)LookupStaticResource("NoPaddingCellGridStyle");
                answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The answer grid has a star column and a fixed 40-unit column, and two Auto rows:
                // choices in the first row, comment in the second.
                answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                answerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                answerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                
                StackLayout choicesLayout = new StackLayout();
                
                BindableButtonGroup buttonGroup = new BindableButtonGroup();
                Grid.SetRow(buttonGroup, 0);
                Grid.SetColumn(buttonGroup, 0);
                buttonGroup.SetBinding(BindableButtonGroup.RadioOrientationProperty, new Binding("RadioOrientation"));
                buttonGroup.MinimumWidth = 140;
                // The group's enabled state reads IsControlEnabled from the list view's own
                // BindingContext. The comment entry below reads it from the list view's parent's
                // BindingContext instead.
                buttonGroup.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsControlEnabled", source: LookupReference("MainListView")));
                // UnansweredItemsDelimited is fixed to the string "0", while FailedItemsDelimited
                // is bound to the item's FailedValue. Each has its own selected background colour,
                // alongside the ordinary selected and unselected colours set below.
                buttonGroup.SetValue(BindableButtonGroup.UnansweredItemsDelimitedProperty, "0");
                buttonGroup.SetValue(BindableButtonGroup.UnansweredSelectedBackgroundColorProperty, Color.FromHex("#FFDF75"));
                buttonGroup.SetBinding(BindableButtonGroup.FailedItemsDelimitedProperty, new Binding("FailedValue"));
                buttonGroup.SetValue(BindableButtonGroup.FailedItemSelectedBackgroundColorProperty, Color.FromHex("#FFB7BF"));
                buttonGroup.SetValue(BindableButtonGroup.SelectedBackgroundColorProperty, Color.FromHex("#B8E0B4"));
                buttonGroup.SetValue(BindableButtonGroup.UnselectedBackgroundColorProperty, Color.Silver);
                buttonGroup.SetValue(BindableButtonGroup.SelectedLabelColorProperty, Color.Black);
                buttonGroup.SetValue(BindableButtonGroup.UnselectedLabelColorProperty, Color.Black);
                // The binding is TwoWay, so a tap in the group writes the new index back to
                // RadioButtonSelection, and a change on the item moves the selection.
                buttonGroup.SetBinding(BindableButtonGroup.SelectedIndexProperty, new Binding("RadioButtonSelection", BindingMode.TwoWay));
                buttonGroup.VerticalOptions = LayoutOptions.Start;
                buttonGroup.SetBinding(BindableButtonGroup.ItemsSourceProperty, new Binding("Choices"));
                choicesLayout.Children.Add(buttonGroup);
                // choicesLayout is given no row or column, so the grid places it in row 0, column
                // 0.
                answerGrid.Children.Add(choicesLayout);
                
                StackLayout commentLayout = new StackLayout();
                Grid.SetRow(commentLayout, 1);
                Grid.SetColumn(commentLayout, 0);
                // The comment block sits in row 1 and spans both answer columns, so it takes the
                // full width under the choices.
                Grid.SetColumnSpan(commentLayout, 2);
                commentLayout.Orientation = StackOrientation.Vertical;
                commentLayout.VerticalOptions = LayoutOptions.Fill;
                
                StackLayout commentHeaderLayout = new StackLayout();
                commentHeaderLayout.Orientation = StackOrientation.Horizontal;
                
                Label commentLabel = new Label();
                commentLabel.Text = "Comment";
                commentHeaderLayout.Children.Add(commentLabel);
                
                Button saveButton = new Button();
                saveButton.Style = (Style)LookupStaticResource("ButtonSFImageStyle");
                saveButton.SetValue(Button.ImageProperty, (FileImageSource)"save.png");
                saveButton.Text = "";
                // The save icon runs the same EntryUnfocusedCommand as the entry's Unfocused
                // behavior. Tapping save and leaving the field therefore follow one path, with the
                // row item as the parameter.
                saveButton.SetBinding(Button.CommandProperty, new Binding("Parent.BindingContext.EntryUnfocusedCommand", source: LookupReference("MainListView")));
                saveButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                commentHeaderLayout.Children.Add(saveButton);
                commentLayout.Children.Add(commentHeaderLayout);
                
                Entry commentEntry = new Entry();
                // CommentText is bound two-way so typed text reaches the item, and MaxLength stops
                // input beyond 1000 characters.
                commentEntry.SetBinding(Entry.TextProperty, new Binding("CommentText", BindingMode.TwoWay));
                commentEntry.MaxLength = 1000;
                commentEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("Parent.BindingContext.IsControlEnabled", source: LookupReference("MainListView")));
                
                EventToCommandBehavior unfocusedBehavior = new EventToCommandBehavior();
                // The behavior is given the Unfocused event by name and a command from the
                // page-level context. Its CommandParameter is the row item through ".", and
                // UseInputParameter is set to true.
                unfocusedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
                unfocusedBehavior.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
                unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("Parent.BindingContext.EntryUnfocusedCommand", source: LookupReference("MainListView")));
                unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
                commentEntry.Behaviors.Add(unfocusedBehavior);
                commentLayout.Children.Add(commentEntry);
                
                answerGrid.Children.Add(commentLayout);
                answerLayout.Children.Add(answerGrid);
                contentLayout.Children.Add(answerLayout);
                
                // The tree is closed from the inside out: content into the outer stack, the stack
                // into the white grid, the grid into the bordered frame, and the frame into the
                // cell.
                stackLayout.Children.Add(contentLayout);
                mainLayout.Children.Add(stackLayout);
                mainWrapperFrame.Content = mainLayout;
                viewCell.View = mainWrapperFrame;
                
                return viewCell;
            }
            
            /// <summary>
            /// Searches parentValues in order and returns the first hit, so earlier entries
            /// override later ones with the same key. A plain ResourceDictionary is used as is. An
            /// IResourcesProvider counts only once its Resources have been created, and other
            /// objects are skipped. If no parent has the key, Application.Current.Resources is
            /// tried, and otherwise KeyNotFoundException names the key. Callers cast the result, so
            /// a value of the wrong type fails at the cast.
            /// </summary>
            private object LookupStaticResource(string key) {
                object value;
                foreach (object parent in parentValues) {
                    ResourceDictionary dictionary = parent as ResourceDictionary;
                    if (dictionary == null) {
                        IResourcesProvider provider = parent as IResourcesProvider;
                        if (provider != null && provider.IsResourcesCreated)
                            dictionary = provider.Resources;
                    }
                    if (dictionary != null && dictionary.TryGetValue(key, out value))
                        return value;
                }
                // When Application.Current is null, the application fallback is skipped and the
                // method goes straight to the exception.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                throw new KeyNotFoundException(string.Format("StaticResource not found for key {0}", key));
            }
            
            /// <summary>
            /// Looks a name up in the name scope of each BindableObject in parentValues, in order,
            /// and returns the first non-null match. Objects that are not bindable, or whose scope
            /// is missing or lacks the name, are passed over. There is no application-level
            /// fallback, so an unmatched name throws KeyNotFoundException. LoadDataTemplate calls
            /// this once per binding that needs MainListView.
            /// </summary>
            private object LookupReference(string name) {
                foreach (object parent in parentValues) {
                    BindableObject bindable = parent as BindableObject;
                    if (bindable == null)
                        continue;
                    INameScope scope = NameScope.GetNameScope(bindable);
                    object found = scope != null ? scope.FindByName(name) : null;
                    if (found != null)
                        return found;
                }
                throw new KeyNotFoundException(string.Format("Can not find the object referenced by {0}", name));
            }
        }
    }
}
