/*
 * Builds a grid of answer controls for one group of questionnaire questions. Assigning ItemsSource
 * clears the inner grid, adds rows and columns from NumberOfRows and NumberOfColumns, and places
 * one control per QuestionCellModel in row-major order, chosen by its AnswerControl string. Typed
 * values reach the model through two-way bindings, and UpdateData runs when an entry loses focus
 * or a combo selection changes. Dropdown-with-other, image, comment, checkbox and grid-radio cells
 * raise events for the host to handle instead. StopFireEvent mutes combo selection handling during
 * a rebuild, and ManualUpdate mutes grid-radio handlers while one checkbox clears its siblings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using Questionnaire.Core.Models;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;

namespace Questionnaire.Core.CustomControls
{
    /// <summary>
    /// The layout holds a single child, MainGrid, and every question control lives in one cell of
    /// that grid.
    /// </summary>
    public class BindableQuestionGroup : StackLayout 
    {
        /// <summary>
        /// ItemsSource is typed as IEnumerable, but the rebuild casts every element to
        /// QuestionCellModel, so any other element type throws during the rebuild.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                nameof(ItemsSource),
                typeof(IEnumerable),
                typeof(BindableQuestionGroup),
                default(List<QuestionCellModel>),
                propertyChanged: OnItemsSourceChanged);
        /// <summary>
        /// NumberOfRows and NumberOfColumns have no change callback. They are read only when
        /// ItemsSource changes, so they must be set before ItemsSource for the layout to use them.
        /// </summary>
        public static readonly BindableProperty NumberOfRowsProperty =
            BindableProperty.Create(
                nameof(NumberOfRows),
                typeof(int),
                typeof(BindableQuestionGroup),
                null);
        public static readonly BindableProperty NumberOfColumnsProperty =
            BindableProperty.Create(
                nameof(NumberOfColumns),
                typeof(int),
                typeof(BindableQuestionGroup),
                null);

        /// <summary>
        /// The light gray background shows through the padding and the grid's default cell spacing
        /// around the white cell contents, so the cells appear outlined.
        /// </summary>
        private Grid MainGrid;

        /// <summary>
        /// GotoDropdown, GotoImage and GotoComment pass this control as sender, while
        /// UpdateCheckbox and UpdateRadioSelection below pass the question model as sender.
        /// </summary>
        public event EventHandler<QuestionCellModel> GotoDropdown;
        public event EventHandler<QuestionCellModel> GotoImage;
        public event EventHandler<QuestionCellModel> GotoComment;
        public event EventHandler<bool> UpdateCheckbox;
        public event EventHandler<int> UpdateRadioSelection;
        /// <summary>
        /// MainGrid is created and attached here, once, and later rebuilds only replace its
        /// children and definitions.
        /// </summary>
        public BindableQuestionGroup()
        {
            MainGrid = new Grid();
            MainGrid.BackgroundColor = Color.LightGray;
            MainGrid.Padding = new Thickness(2);
            this.Children.Add(MainGrid);
        }
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        public int NumberOfRows
        {
            get => (int)GetValue(NumberOfRowsProperty);
            set => SetValue(NumberOfRowsProperty, value);
        }
        public int NumberOfColumns
        {
            get => (int)GetValue(NumberOfColumnsProperty);
            set => SetValue(NumberOfColumnsProperty, value);
        }
        /// <summary>
        /// A null new value returns early and leaves the current controls in place. Otherwise the
        /// grid is emptied and filled again from the new sequence.
        /// </summary>
        private static void OnItemsSourceChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // The running index is the item's position in the sequence, and the cell placement
            // reads its row and column from it.
            var index = 0;
            var control = bindable as BindableQuestionGroup;
            if (newvalue != null) {
                // The flag stays set for the whole rebuild, so SelectionChanged returns early for
                // any combo selection change raised while the controls are being built.
                control.StopFireEvent = true;
                control.MainGrid.Children.Clear();
                control.CreateGridDefinitions();
                // Each item advances the index even when its AnswerControl matches no case, so
                // that item's cell is left empty instead of shifting later items.
                foreach (var item in (IEnumerable)newvalue)
                {
                    var question = (QuestionCellModel)item;
                    control.CreateContronAtCell(question, index++);
                }
                control.StopFireEvent = false;
            }                
        }
        /// <summary>
        /// This adds one auto-sized column per NumberOfColumns and one auto-sized row per
        /// NumberOfRows, after clearing the row definitions.
        /// </summary>
        private void CreateGridDefinitions()
        {
            this.MainGrid.RowDefinitions.Clear();
            for (var i = 0; i < this.NumberOfColumns; i++)
                this.MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            for (var j = 0; j < this.NumberOfRows; j++)
                this.MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }
        /// <summary>
        /// This maps the item index to a grid cell and dispatches on AnswerControl. Strings that
        /// match no case create nothing.
        /// </summary>
        private void CreateContronAtCell(QuestionCellModel question, int index)
        {
            // The layout is row-major and NumberOfColumns must be nonzero here. With 3 columns,
            // index 5 gives row 5 / 3 = 1 and column 5 % 3 = 2.
            int cellRow = index / NumberOfColumns;
            int cellColumn = index % NumberOfColumns;
            // All three DynamicExpr variants share one read-only entry builder.
            switch (question.AnswerControl)
            {
                case "Dropdown":
                    CreateDropdownControl(question, cellRow, cellColumn);
                    break;
                case "DropdownWithOther":
                    CreateDropdownWithOtherControl(question, cellRow, cellColumn);
                    break;
                case "Radio":
                    CreateRadioControl(question, cellRow, cellColumn);
                    break;
                case "Checkbox":
                    CreateCheckboxControl(question, cellRow, cellColumn);
                    break;
                case "Textbox":
                    CreateTextboxControl(question, cellRow, cellColumn);
                    break;
                case "Number":
                    CreateNumberControl(question, cellRow, cellColumn);
                    break;
                case "DynamicExpr-Bool":
                case "DynamicExpr-Text":
                case "DynamicExpr-Lookup":
                    CreateDynamicExprControl(question, cellRow, cellColumn);
                    break;
                case "Formula":
                    CreateFormulaControl(question, cellRow, cellColumn);
                    break;
                case "Float":
                    CreateFloatControl(question, cellRow, cellColumn);
                    break;
                case "Label":
                    CreateLabelControl(question, cellRow, cellColumn);
                    break;
                case "GridLabel":
                    CreateGridLabelControl(question, cellRow, cellColumn);
                    break;
                case "GridRadio":
                    CreateGridRadioControl(question, cellRow, cellColumn);
                    break;
                case "Text":
                    CreateTextControl(question, cellRow, cellColumn);
                    break;
                case "Hyperlink":
                    CreateHypelinkControl(question, cellRow, cellColumn);
                    break;
                case "Image":
                    CreateImageControl(question, cellRow, cellColumn);
                    break;
                case "GridComment":
                    CreateCommentControl(question, cellRow, cellColumn);
                    break;
            }
        }
        /// <summary>
        /// This is a combo box whose DataSource is bound to the model's Choices. A selection is
        /// written back through SelectionChanged.
        /// </summary>
        private void CreateDropdownControl(QuestionCellModel question, int cellRow, int cellColumn)
        {
            SfComboBox control = new SfComboBox
            {
                BindingContext = question,
                WidthRequest = question.ControlWidth,
                HeightRequest = 32,                
                BackgroundColor = Color.Transparent,
                TextColor = Color.Black
            };
            // A negative RadioButtonSelection means nothing is selected. Otherwise it must be a
            // valid index into Choices.
            if (question.RadioButtonSelection >= 0)
            {
                control.SelectedItem = question.Choices[question.RadioButtonSelection];
            }
            // Binding DataSource by the path "Choices" lets the list follow a replaced Choices
            // property when the model raises change notifications.
            control.SetBinding(SfComboBox.DataSourceProperty, "Choices");
            control.SelectionChanged += SelectionChanged;
            control.BackgroundColor = Color.White;

            this.MainGrid.Children.Add(control, cellColumn, cellRow);
        }
        /// <summary>
        /// This is a read-only text box with a dropdown icon button. The value is chosen outside
        /// this control, and the button only raises GotoDropdown with the question.
        /// </summary>
        private void CreateDropdownWithOtherControl(QuestionCellModel question, int cellRow, int cellColumn)
        {
            var textboxReadOnly = new Entry
            {
                BindingContext = question,
                WidthRequest = question.ControlWidth,
                IsReadOnly = true,
                HeightRequest = 38,
                BackgroundColor = Color.White,
                TextColor = Color.Black
            };
            // The entry is read-only, so the two-way binding only displays EditorTextReadOnly.
            // Whatever handles GotoDropdown is expected to change that property.
            textboxReadOnly.SetBinding(Entry.TextProperty, "EditorTextReadOnly", BindingMode.TwoWay);

            var dropdownWithOtherButton = new ImageButton
            {
                Style =  Application.Current.Resources["ButtonIconStyle"] as Style,
                BackgroundColor = Color.White,
                HeightRequest = 28,
                WidthRequest = 26,
                Source = ImageSource.FromFile("dropdown.png"),
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 2, 0)
            };
            // The lambda captures this cell's question, so each button reports its own model.
            dropdownWithOtherButton.Clicked
                += (sender, e) => {
                    GotoDropdown?.Invoke(this, question);
                };

            // The gray background with padding of one unit on the left, top and bottom shows as a
            // thin border on those three sides of the text box.
            var textboxStack = new StackLayout
            {
                BackgroundColor = Color.LightGray,
                Padding = new Thickness(1,1,0,1),
                Children =
                {
                    textboxReadOnly
                }
            };
            var grandStack = new StackLayout
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(2,2,0,2),
                Children =
                {
                    textboxStack
                }
            }; 
            // The two auto-sized columns keep the text box and the icon button side by side.
            var grid = new Grid
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(0),
                ColumnDefinitions=
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
            };
            grid.Children.Add(grandStack, 0, 0);
            grid.Children.Add(dropdownWithOtherButton, 1, 0);

            this.MainGrid.Children.Add(grid, cellColumn, cellRow);
        }
        /// <summary>
        /// This builds the same combo box as Dropdown, except that DataSource is set once from the
        /// current Choices list instead of through a binding.
        /// </summary>
        private void CreateRadioControl(QuestionCellModel question, int cellRow, int cellColumn)
        {
            SfComboBox control = new SfComboBox {
                BindingContext = question,
                WidthRequest = question.ControlWidth,
                HeightRequest = 32,
                BackgroundColor = Color.White,
                TextColor = Color.Black
            };
            if (question.RadioButtonSelection >= 0)
            {
                control.SelectedItem = question.Choices[question.RadioButtonSelection];
            }
            // SelectionChanged casts DataSource to List<string>, so Choices must be a
            // List<string>.
            control.DataSource = question.Choices;
            control.SelectionChanged += SelectionChanged;
            this.MainGrid.Children.Add(control, cellColumn, cellRow);
        }
        /// <summary>
        /// The check state is copied from CheckValue once and is not bound. Changes are only
        /// reported through UpdateCheckbox, which receives the question as sender and the new
        /// state.
        /// </summary>
        private void CreateCheckboxControl(QuestionCellModel question, int cellRow, int cellColumn)
        {
            var checkbox = new SfCheckBox
            {
                IsChecked = question.CheckValue,
                BackgroundColor = Color.White,
                UncheckedColor = Color.Black,
                CheckedColor = Color.Green,
                WidthRequest = 26,
            };
            // e.IsChecked.Value assumes the box never enters an indeterminate state, because a
            // null value would throw.
            checkbox.StateChanged += (s, e) => {
                UpdateCheckbox?.Invoke(question, e.IsChecked.Value);
            };

            var checkboxStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(0),
                Children =
                {
                    checkbox
                }
            };

            var stack = new Grid
            {
                BackgroundColor = Color.White,
                Children =
                {
                    checkboxStack
                }
            };
            this.MainGrid.Children.Add(stack, cellColumn, cellRow);
        }
        /// <summary>
        /// Text is two-way bound to TextValue, so the model changes as the user types. UpdateData
        /// runs only once focus leaves the entry.
        /// </summary>
        private void CreateTextboxControl(QuestionCellModel question, int cellRow, int cellColumn)
        {
            Entry control = new Entry
            {
                BindingContext = question,
                WidthRequest = question.ControlWidth,
                BackgroundColor = Color.White,
                TextColor = Color.Black
            };
            control.SetBinding(Entry.TextProperty, "TextValue", BindingMode.TwoWay);
            // Ctrl_Unfocused reads the question back from BindingContext, so the entry must keep
            // the question as its binding context.
            control.Unfocused += Ctrl_Unfocused;
            this.MainGrid.Children.Add(control, cellColumn, cellRow);
        }
        private void CreateNumberControl(QuestionCellModel question, int cellRow, int cellColumn)
        {
            Entry control = new Entry
            {
                BindingContext = question,
                WidthRequest = question.ControlWidth,                                
                BackgroundColor = Color.White,
                TextColor = Color.Black
            };
            // Number cells bind to IntegerValue, and the binding converts between the entry's
            // string and the model property.
            control.SetBinding(Entry.TextProperty, "IntegerValue", BindingMode.TwoWay);
            control.Keyboard = Keyboard.Numeric;
            control.Unfocused += Ctrl_Unfocused;
            this.MainGrid.Children.Add(control, cellColumn, cellRow);
        }
        /// <summary>
        /// This read-only entry shows IntegerValue. It attaches no Unfocused handler, so it never
        /// calls UpdateData.
        /// </summary>
        private void CreateDynamicExprControl(QuestionCellModel question, int cellRow, int cellColumn)
        {
            Entry control = new Entry
            {
                BindingContext = question,
                WidthRequest = question.ControlWidth,                
                BackgroundColor = Color.White,
                TextColor = Color.Black
            };
            control.SetBinding(Entry.TextProperty, "IntegerValue", BindingMode.TwoWay);
            control.IsReadOnly = true;
            this.MainGrid.Children.Add(control, cellColumn, cellRow);
        }
        /// <summary>
        /// Formula cells use a read-only entry bound to FloatValue. The value is computed elsewhere
        /// and only displayed here.
        /// </summary>
        private void CreateFormulaControl(QuestionCellModel question, int cellRow, int cellColumn)
        {
            Entry control = new Entry
            {
                BindingContext = question, 
                WidthRequest = question.ControlWidth,                
                BackgroundColor = Color.White,
                TextColor = Color.Black
            };
            control.SetBinding(Entry.TextProperty, "FloatValue", BindingMode.TwoWay);
            control.IsReadOnly = true;
            this.MainGrid.Children.Add(control, cellColumn, cellRow);
        }
        /// <summary>
        /// This is the editable counterpart of the formula cell: it is bound to FloatValue and
        /// commits on focus loss like the other editable entries.
        /// </summary>
        private void CreateFloatControl(QuestionCellModel question, int cellRow, int cellColumn)
        {
            Entry control = new Entry
            {
                BindingContext = question,
                WidthRequest = question.ControlWidth,               
                BackgroundColor = Color.White,
                TextColor = Color.Black
            };
            control.SetBinding(Entry.TextProperty, "FloatValue", BindingMode.TwoWay);
            control.Unfocused += Ctrl_Unfocused;
            control.Keyboard = Keyboard.Numeric;
            this.MainGrid.Children.Add(control, cellColumn, cellRow);
        }
        /// <summary>
        /// The label text is copied once from TextValue. The binding context is set but nothing is
        /// bound, so later model changes are not shown.
        /// </summary>
        private void CreateLabelControl(QuestionCellModel question, int cellRow, int cellColumn)
        {
            var label = new Label
            {
                BindingContext = question,
                Text = question.TextValue,
                TextColor = Color.Navy,
                Margin = new Thickness(4, 4, 0, 0),
            };
            var stack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    label
                }
            };
            this.MainGrid.Children.Add(stack, cellColumn, cellRow);
        }
        /// <summary>
        /// This builds a header row with one label per choice, so that grid-radio rows of the same
        /// width below can line up with it.
        /// </summary>
        private void CreateGridLabelControl(QuestionCellModel question, int cellRow, int cellColumn)
        {
            var grid = new Grid
            {
                Padding = new Thickness(2),
                WidthRequest = question.ControlWidth,                
                Margin = new Thickness(0, 4, 0, 0),
            };

            // Each column gets an equal share of ControlWidth minus 3. For example, a width of 300
            // with 4 choices gives 300 / 4 − 3 = 72 per column.
            var columnWidth = new GridLength(((double)question.ControlWidth / question.Choices.Count) - 3);
            for (var i=0; i < question.Choices.Count; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)columnWidth });
            }
            for (var i = 0; i < question.Choices.Count; i++)
            {
                var label = new Label
                {
                    BindingContext = question,
                    Text = question.Choices[i],
                    TextColor = Color.Navy
                };
                var stack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Children =
                    {
                        label
                    }
                };
                grid.Children.Add(stack, i, 0);
            }

            this.MainGrid.Children.Add(grid, cellColumn, cellRow);
        }
        /// <summary>
        /// This builds one checkbox per choice that acts like a radio group. Checking one clears
        /// the others, and the new selection is reported through UpdateRadioSelection rather than
        /// written to the model here.
        /// </summary>
        private void CreateGridRadioControl(QuestionCellModel question, int cellRow, int cellColumn)
        {
            var grid = new Grid
            {
                BackgroundColor = Color.LightGray,
                Padding = new Thickness(2),
                WidthRequest = question.ControlWidth,
            };

            // Each cell requests an equal share of ControlWidth, for example 300 / 3 = 100 with
            // three choices. The auto-sized columns then take that requested width.
            var columnWidth = (double)question.ControlWidth / question.Choices.Count;
            for (var i = 0; i < question.Choices.Count; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
            for (var i = 0; i < question.Choices.Count; i++)
            {
                // TabIndex stores the choice index i, and the handler uses it to tell the boxes
                // apart and to report the selection.
                var checkbox = new SfCheckBox
                {
                    IsChecked = question.RadioButtonSelection == i,
                    BackgroundColor = Color.White,
                    UncheckedColor = Color.Black,
                    CheckedColor = Color.Green,
                    WidthRequest = 26,
                    TabIndex = i,
                };
                // Clearing a sibling's IsChecked fires that sibling's StateChanged, and the
                // ManualUpdate guard makes those nested calls return at once.
                checkbox.StateChanged += (s, e) => {
                    // ManualUpdate is one flag for the whole control, so while it is set every
                    // grid-radio handler in this group returns early.
                    if (ManualUpdate)
                        return;
                    var ctrl = ((SfCheckBox)s);
                    // The three Parent steps go from the checkbox to its StackLayout, then to its
                    // cell Grid, then to the row grid that holds every cell of this question.
                    var currentGrid = (Grid)ctrl.Parent.Parent.Parent;
                    ManualUpdate = true;
                    // Every child of the row grid is a cell Grid whose first child is a
                    // StackLayout wrapping a single checkbox, matching how the cells are built
                    // below.
                    foreach (Grid cellGrid in currentGrid.Children)
                    {
                        var cellStack = (StackLayout)cellGrid.Children[0];
                        var c = (SfCheckBox)cellStack.Children[0];
                        // Only boxes other than the one the user touched are cleared, so at most
                        // one box stays checked.
                        if (c.IsChecked.Value && c.TabIndex != ctrl.TabIndex)
                        {
                            c.IsChecked = false;
                        }
                    }
                    ManualUpdate = false;

                    // For example, with three choices and RadioButtonSelection 1: unchecking box 1
                    // reports -1, and checking box 2 clears box 1 silently and reports 2.
                    if (!e.IsChecked.Value && ctrl.TabIndex == question.RadioButtonSelection)
                    {
                        UpdateRadioSelection?.Invoke(question, -1);
                    }
                    else
                    {
                        UpdateRadioSelection?.Invoke(question, ctrl.TabIndex);
                    }
                };

                var checkboxStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0),
                    Children =
                    {
                        checkbox
                    }
                };

                // The cell grid is white against the gray row grid, whose padding shows as a
                // border around the cells.
                var stack = new Grid
                {
                    WidthRequest = columnWidth,
                    BackgroundColor = Color.White,
                    Children =
                    {
                        checkboxStack
                    }
                };
                grid.Children.Add(stack, i, 0);
            }

            this.MainGrid.Children.Add(grid, cellColumn, cellRow);
        }
        /// <summary>
        /// This shows TextValue as static black text, copied once. The single column is fixed to
        /// ControlWidth, so long text wraps within that width.
        /// </summary>
        private void CreateTextControl(QuestionCellModel question, int cellRow, int cellColumn)
        {
            var label = new Label
            {
                BindingContext = question,
                Text = question.TextValue,
                TextColor = Color.Black,
                Margin = new Thickness(4, 4, 0, 0),
            };
            var grid = new Grid
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = question.ControlWidth }
                }
            };
            grid.Children.Add(label);

            this.MainGrid.Children.Add(grid, cellColumn, cellRow);
        }
        /// <summary>
        /// TextValue holds the display text and the link target separated by a vertical bar, as in
        /// "Text|target".
        /// </summary>
        private void CreateHypelinkControl(QuestionCellModel question, int cellRow, int cellColumn)
        {
            var hyperLinkLabel = new HyperlinkLabel();
            // The split must yield at least two parts, because values[1] is read for the Url.
            var values = question.TextValue.Split("|");
            hyperLinkLabel.Text = values[0];
            hyperLinkLabel.FontSize = 15;
            hyperLinkLabel.TextColor = Color.Blue;
            hyperLinkLabel.VerticalOptions = LayoutOptions.Center;
            hyperLinkLabel.HorizontalOptions = LayoutOptions.Center;
            hyperLinkLabel.Url = values[1];

            var grid = new Grid
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = question.ControlWidth }
                }
            };
            grid.Children.Add(hyperLinkLabel);

            this.MainGrid.Children.Add(grid, cellColumn, cellRow);
        }
        /// <summary>
        /// This is a camera icon button whose picture follows CameraImageFile. A tap raises
        /// GotoImage with this control and the question.
        /// </summary>
        private void CreateImageControl(QuestionCellModel question, int cellRow, int cellColumn)
        {
            var imageSize = 26;
            var cameraButton = new ImageButton
            {
                BindingContext = question,
                WidthRequest = imageSize,
                HeightRequest = imageSize,
            };
            // The Source binding lets the icon change, for example once an image exists, whenever
            // the model updates CameraImageFile with a change notification.
            cameraButton.SetBinding(ImageButton.SourceProperty, "CameraImageFile", BindingMode.TwoWay);
            cameraButton.Clicked
                += (sender, e) => {
                    GotoImage?.Invoke(this, question);
                };
            var grid = new Grid
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(5),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = imageSize }
                }
            };
            grid.Children.Add(cameraButton);
            this.MainGrid.Children.Add(grid, cellColumn, cellRow);
        }
        /// <summary>
        /// The comment cell mirrors the image cell, but its icon follows NoteImageFile and a tap
        /// raises GotoComment.
        /// </summary>
        private void CreateCommentControl(QuestionCellModel question, int cellRow, int cellColumn)
        {
            var imageSize = 26;
            var commentButton = new ImageButton
            {
                BindingContext = question,
                WidthRequest = imageSize,
                HeightRequest = imageSize,
            };
            commentButton.SetBinding(ImageButton.SourceProperty, "NoteImageFile", BindingMode.TwoWay);
            commentButton.Clicked
                += (sender, e) => {
                    GotoComment?.Invoke(this, question);
                };
            var grid = new Grid
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(5),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = imageSize }
                }
            };
            grid.Children.Add(commentButton);
            this.MainGrid.Children.Add(grid, cellColumn, cellRow);
        }
        /// <summary>
        /// Both Dropdown and Radio combo boxes share this handler. It turns the chosen string back
        /// into an index into the choice list.
        /// </summary>
        private void SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            // This returns early while OnItemsSourceChanged is rebuilding the grid.
            if (StopFireEvent)
                return;
            var picker = (SfComboBox)sender;
            var source = (List<string>)picker.DataSource;
            // IndexOf finds the first equal string, so duplicate choices map to the earliest one.
            // A value that is not in the list gives -1, which is stored as no selection.
            var index = source.IndexOf((string)e.Value);
            var question = (QuestionCellModel)((SfComboBox)sender).BindingContext;
            question.RadioButtonSelection = index;
            // DisableIncomingEvent is cleared before each UpdateData call, here and in
            // Ctrl_Unfocused.
            question.DisableIncomingEvent = false;
            question.UpdateData();
        }
        /// <summary>
        /// This handler is shared by the Textbox, Number and Float entries. The bound value is
        /// already in the model, so it only calls UpdateData.
        /// </summary>
        private void Ctrl_Unfocused(object sender, FocusEventArgs e)
        {
            var Ctrl = (Entry)sender;
            var question = (QuestionCellModel)Ctrl.BindingContext;
            question.DisableIncomingEvent = false;
            question.UpdateData();
        }

        /// <summary>
        /// ManualUpdate is the re-entrancy guard for grid-radio checkboxes. It is set only during
        /// the sibling-clearing loop.
        /// </summary>
        public bool ManualUpdate;
        private bool _stopFireEvent;
        /// <summary>
        /// StopFireEvent is set true and then false around each rebuild and is checked only in
        /// SelectionChanged.
        /// </summary>
        public bool StopFireEvent {
            get => _stopFireEvent;
            set {
                _stopFireEvent = value;
            }
        }
    }
}
