/*
 * Shows a list of questions and, when a row is tapped, adds or removes an answer control below
 * that row. The constructor that takes a view model builds the questions and hands MainListView to
 * the view model, and only then clears IsInitializing. The lifecycle overrides share three flags
 * on the view model (IsInitialized, IsNavigationTo, IsDisappearing). OnAppearing resets them and
 * refreshes, OnDisappearing marks the page as leaving, and OnParentSet reads them to decide
 * whether to dispose the view model and drop Content. The radio and dropdown builders bind their
 * fields to the tapped row's data and send saves through commands on the list view's binding
 * context.
 */
using Acr.UserDialogs;
using Questionnaire.Core.Behaviors;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {
        #region ctor
        /// <summary>
        /// Only loads the XAML: it sets up no view model, so IsInitializing stays true for pages
        /// built this way.
        /// </summary>
        public QuestionInteractivePage()
        {
            InitializeComponent();
        }

        public QuestionInteractivePage(QuestionInteractiveViewModel model) : base(model)
        {
            InitializeComponent();
            // The questions are shown before MainListView is passed to ViewModel.Init, and the
            // flag is cleared only after both steps have run.
            ShowQuestions();
            ViewModel.Init(MainListView);
            IsInitializing = false;
        }
        #endregion

        /// <summary>
        /// Public field that stays true until the view-model constructor has finished; nothing else
        /// in this class sets it.
        /// </summary>
        public bool IsInitializing = true;
        #region Override
        /// <summary>
        /// This is async void, so the base call and the flag resets run synchronously before the
        /// first await, and the awaited Refresh with an empty string runs last.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.IsInitialized = true;
            ViewModel.IsNavigationTo = false;
            ViewModel.IsDisappearing = false;
            ViewModel?.Init();
            await ViewModel?.Refresh("");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel.IsDisappearing = true;
            // Section info is updated only when the page is left while IsNavigationTo is false.
            if (!ViewModel.IsNavigationTo)
            {
                ViewModel.UpdateSecitonInfo();
            }
        }

        /// <summary>
        /// Disposes in two flag states. Example: right after OnAppearing (initialized, not
        /// navigating, not disappearing), the first branch fires. After OnDisappearing with
        /// IsNavigationTo true, the second branch fires. After OnDisappearing with IsNavigationTo
        /// false, neither branch matches, so the view model is kept.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (ViewModel.IsInitialized && !ViewModel.IsNavigationTo && !ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                // Content is cleared together with the disposal, which leaves the page with no
                // view tree.
                Content = null;
            }
            if (ViewModel.IsNavigationTo && ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                Content = null;
            }
        }
        #endregion
        /// <summary>
        /// The tapped Label must sit directly in a Grid whose grandparent is a StackLayout, or
        /// parentCell is null. An expand appends one control at the end of that StackLayout. A
        /// collapse removes the last child only when there is more than one, so the first child
        /// (the row itself) is never removed.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var parent = ((Xamarin.Forms.Label)sender).Parent as Grid;
            var parentCell = parent.Parent.Parent as Xamarin.Forms.StackLayout;

            // IsExpanding is only read here; this handler does not toggle it.
            if (ViewModel.IsExpanding)
            {
                switch (ViewModel.AnswerControl)
                {
                    case "Radio":
                        parentCell.Children.Add(CreateRadioControl(parent));
                        break;
                    // Both dropdown variants share the same builder.
                    case "Dropdown":
                    case "DropdownWithOther":
                        parentCell.Children.Add(CreateDropdownControl(parent));
                        break;
                    case "Textbox":
                        parentCell.Children.Add(CreateTextboxControl(parent));
                        break;
                    case "Editor":
                        parentCell.Children.Add(CreateEditorControl(parent));
                        break;
                    case "Float":
                        parentCell.Children.Add(CreateFloatControl(parent));
                        break;
                    case "Number":
                        parentCell.Children.Add(CreateNumberControl(parent));
                        break;
                    case "UserDefined":
                        parentCell.Children.Add(CreateUserDefinedControl(parent));
                        break;
                    case "Range-Text":
                        parentCell.Children.Add(CreateRangeTextControl(parent));
                        break;
                    case "Timestamp":
                        parentCell.Children.Add(CreateTimestampControl(parent));
                        break;
                    // An unknown AnswerControl value adds nothing, so the row stays collapsed.
                    default:
                        break;
                }
            }
            else if (parentCell.Children.Count > 1)
            {
                // Expects the expanded control to be the last child, as it was appended last
                // during the expand.
                parentCell.Children.RemoveAt(parentCell.Children.Count - 1);
            }
        }

        #region Create Control Methods

        /// <summary>
        /// Creates the radio control.
        /// </summary>
        /// <returns>The radio control.</returns>
        private StackLayout CreateRadioControl(Grid parent)
        {
            // Make radio grid
            var stackControl = new StackLayout { Padding = new Thickness(0), Margin = new Thickness(0) };
            // One star-width column holds the buttons in row 0 and the comment area in row 1.
            var controlGrid = new Grid { BackgroundColor = Color.White, Padding = new Thickness(0), Margin = new Thickness(0) };
            controlGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            controlGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var buttonStack = new StackLayout { Padding = new Thickness(0), Margin = new Thickness(0) };
            var bindableButtonGroup = new BindableButtonGroup
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
            };
            // No source is given here, so these paths resolve against the row item that becomes
            // the control's inherited binding context. SelectedIndex is two-way, so a tap writes
            // the index back to RadioButtonSelection.
            bindableButtonGroup.SetBinding(BindableButtonGroup.RadioOrientationProperty, "FailedValue", BindingMode.Default);
            bindableButtonGroup.SetBinding(BindableButtonGroup.ItemsSourceProperty, "Choices", BindingMode.Default);
            bindableButtonGroup.SetBinding(BindableButtonGroup.SelectedIndexProperty, "RadioButtonSelection", BindingMode.TwoWay);
            bindableButtonGroup.MinimumWidth = 140;
            // Enabled state is copied once when the control is created, not bound, so later
            // changes to IsControlEnabled do not reach a control that is already expanded.
            bindableButtonGroup.IsEnabled = ViewModel.IsControlEnabled;
            // The three hex colors mark unanswered, failed and selected buttons; the unanswered
            // state uses "0" as its delimited marker value.
            bindableButtonGroup.UnansweredItemsDelimited = "0";
            bindableButtonGroup.UnansweredSelectedBackgroundColor = Xamarin.Forms.Color.FromHex("#ffdf75");
            bindableButtonGroup.FailedItemSelectedBackgroundColor = Xamarin.Forms.Color.FromHex("#ffb7bf");
            bindableButtonGroup.SelectedBackgroundColor = Xamarin.Forms.Color.FromHex("#b8e0b4");
            bindableButtonGroup.UnselectedBackgroundColor = Color.Silver;
            bindableButtonGroup.SelectedLabelColor = Color.Black;
            bindableButtonGroup.UnselectedBackgroundColor = Color.Silver;

            buttonStack.Children.Add(bindableButtonGroup);

            //Textbox
            var textboxGrid = new StackLayout { Orientation = StackOrientation.Vertical, Padding = new Thickness(0), Margin = new Thickness(0), VerticalOptions = LayoutOptions.Fill };
            //Question comment
            var textBoxSL1 = new StackLayout(){ Orientation = StackOrientation.Horizontal, Margin = new Thickness(0) };
            textBoxSL1.Children.Add(new Label { Text = "Comment ", TextColor = Color.Black, Margin = new Thickness(4,0,0,0) });
            var commentSaveButton = new ImageButton { Style = (Style)Application.Current.Resources["ButtonIconStyle"], Source = "save.png", HeightRequest = 22 };
            // The command comes from the page-level binding context of MainListView. The parameter
            // binding has a Source and no path, so the row's item itself is passed.
            commentSaveButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: MainListView));
            commentSaveButton.SetBinding(ImageButton.CommandParameterProperty, new Binding { Source = parent.BindingContext });
            textBoxSL1.Children.Add(commentSaveButton);

            // Comments are limited to 1000 characters and are bound two-way to the row's
            // CommentText.
            var commentEntry = new CustomEntry { MaxLength = 1000, IsEnabled = ViewModel.IsControlEnabled };
            commentEntry.SetBinding(Entry.TextProperty, "CommentText", BindingMode.TwoWay);
            commentEntry.TextColor = Color.Black;

            // When the entry loses focus, the same command as the save button fires with the same
            // row item, so leaving the field also saves the comment.
            var commentBehavior = new EventToCommandBehavior
            {
                EventName = "Unfocused",
                UseInputParameter = true
            };
            commentBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: MainListView));
            commentBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding { Source = parent.BindingContext });
            commentEntry.Behaviors.Add(commentBehavior);

            textboxGrid.Children.Add(textBoxSL1);
            textboxGrid.Children.Add(commentEntry);

            // Add grid to stack layout
            controlGrid.Children.Add(buttonStack, 0, 0);
            // The comment area goes into row 1, below the radio buttons in row 0.
            controlGrid.Children.Add(textboxGrid, 0, 1);
            stackControl.Children.Add(controlGrid);

            return stackControl;
        }

        /// <summary>
        /// Creates the dropdown control.
        /// </summary>
        /// <returns>The dropdown control.</returns>
        private StackLayout CreateDropdownControl(Grid parent)
        {
            // Returns a wrapper StackLayout, like the radio builder, so the tap handler can add
            // and remove it as one child.
            var subGrid = new StackLayout();

            // Make dropdown grid
            var dropdownGrid = new Grid { BackgroundColor = Color.White, Padding = new Thickness(0), Style = (Style)Application.Current.Resources["NoPaddingCellGridStyle"] };
            // The star column holds the text display and the auto column holds the dropdown
            // button; row 0 is the selection line and row 1 is the comment area.
            dropdownGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            dropdownGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            dropdownGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            dropdownGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            StackLayout frameEntryStack = new StackLayout { BackgroundColor = Color.White };

            // Add readonly Entry
            StackLayout entryFrame = new StackLayout { BackgroundColor = Color.LightGray, Padding = new Thickness(1) };
            Grid entryGrid = new Grid { Style = (Style)Application.Current.Resources["NoPaddingCellGridStyle"] };
            entryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            entryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Two-way bound to EditorTextReadOnly on the row item.
            CustomEntry entry = new CustomEntry() { BackgroundColor = Color.White, TextColor = Color.Black, MaxLength = 1000, IsEnabled = true };
            entry.SetBinding(Entry.TextProperty, "EditorTextReadOnly", BindingMode.TwoWay);
            Label label = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.Transparent,
                IsEnabled = false
            };
            //using a short sentence, otherwise it will not look accurate because of tweaks in entry
            entry.Text = "Use this for textbox to show text in Dark Mode for Android";
            entryGrid.Children.Add(entry, 0, 0);
            // The transparent, disabled label is placed in the same grid cell as the entry, so it
            // is stacked over it.
            entryGrid.Children.Add(label, 0, 0);
            entryFrame.Children.Add(entryGrid);
            frameEntryStack.Children.Add(entryFrame);

            // Dropdown frame
            StackLayout dropdownFrame = new StackLayout { BackgroundColor = Color.White };

            // Add image button on top
            StackLayout secondFrame = new StackLayout { BackgroundColor = Color.LightGray, Padding = new Thickness(1) };

            // Add image for dropdown first
            var dropdownImage = new ImageButton { Style = (Style)Application.Current.Resources["ButtonIconStyle"], Source = "dropdown.png", BackgroundColor = Color.White, HeightRequest = 34, WidthRequest = 36 };
            // Opens the dropdown through the page-level ShowDropdownCommand and passes the tapped
            // row's item, so the command knows which question to edit.
            dropdownImage.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ShowDropdownCommand", source: MainListView));
            dropdownImage.SetBinding(ImageButton.CommandParameterProperty, new Binding { Source = parent.BindingContext });
            secondFrame.Children.Add(dropdownImage);
            dropdownFrame.Children.Add(secondFrame);

            // Make textbox grid
            var textboxGrid = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.Fill };
            //Question comment
            var textBoxSL1 = new StackLayout { Orientation = StackOrientation.Horizontal };
            textBoxSL1.Children.Add(new Label { Text = "Comment ", TextColor = Color.Black });
            var commentSaveButton = new ImageButton { Style = (Style)Application.Current.Resources["ButtonIconStyle"], Source = "save.png", HeightRequest = 22 };
            commentSaveButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: MainListView));
            commentSaveButton.SetBinding(ImageButton.CommandParameterProperty, new Binding { Source = parent.BindingContext });
            textBoxSL1.Children.Add(commentSaveButton);
            // This comment block has the same bindings and unfocus behaviour as the one in the
            // radio builder.
            var commentEntry = new CustomEntry { MaxLength = 1000, IsEnabled = ViewModel.IsControlEnabled };
            commentEntry.SetBinding(Entry.TextProperty, "CommentText", BindingMode.TwoWay);
            commentEntry.TextColor = Color.Black;
            var commentBehavior = new EventToCommandBehavior
            {
                EventName = "Unfocused",
                UseInputParameter = true
            };
            commentBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: MainListView));
            commentBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding { Source = parent.BindingContext });
            commentEntry.Behaviors.Add(commentBehavior);

            textboxGrid.Children.Add(textBoxSL1);
            textboxGrid.Children.Add(commentEntry);

            // Add grid to stack layout
            dropdownGrid.Children.Add(frameEntryStack, 0, 0);
            dropdownGrid.Children.Add(dropdownFrame, 1, 0);
            dropdownGrid.Children.Add(textboxGrid, 0, 1);
            // The comment area spans both columns, so it runs under the text field and the
            // dropdown button.
            Grid.SetColumnSpan(textboxGrid, 2);
            subGrid.Children.Add(dropdownGrid);

            return subGrid;
        }
        #endregion
    }
}
