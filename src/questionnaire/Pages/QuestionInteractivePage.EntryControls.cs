/*
 * Builds the answer controls that go inside a question cell of the page's list, with one builder
 * per kind of answer: free text, editor text, decimal, integer, a user-defined question and a
 * from/to range. Each builder returns a new StackLayout. Its entries bind by path to the
 * QuestionCellModel that the cell passes down as BindingContext, so typed values go straight back
 * into that model. Each entry also gets an EventToCommandBehavior. When the entry loses focus, the
 * behavior runs EntryUnfocusedCommand from MainListView's BindingContext, with the parent Grid's
 * BindingContext as the parameter. The caller must pass a parent whose BindingContext is already
 * set.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Questionnaire.Core.Behaviors;
using Questionnaire.Core.Converters;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.CustomRenderer;
using Questionnaire.Core.CustomViews;
using Questionnaire.Core.Interfaces;
using Questionnaire.Core.Models;
using Questionnaire.Core.Models.Payload;
using Questionnaire.Core.Resources;
using Questionnaire.Core.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using QuestionListViewItem = Questionnaire.Core.Models.QuestionCellModel;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {
        /// <summary>
        /// Builds one free-text entry bound to TextValue, with the unit of measure beside it. The
        /// entry's width comes from ControlWidth. Column 0 is Auto, so it sizes to that width, and
        /// the Star column gives the label the rest of the row.
        /// </summary>
        private StackLayout CreateTextboxControl(Grid parent)
        {
            var stackLayout = new StackLayout();
            Grid grid;
            // BackgroundColor and Padding are set here as local values, which Xamarin.Forms ranks
            // above style setters, so they hold even if NoPaddingCellGridStyle sets them. If the
            // resource is not a Style, the cast gives null and the grid keeps its defaults.
            stackLayout.Children.Add(grid = new Grid
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(0),
                Style = Application.Current.Resources["NoPaddingCellGridStyle"] as Style,
                ColumnDefinitions = {
                            new ColumnDefinition { Width = GridLength.Auto },
                             new ColumnDefinition { Width = GridLength.Star }
                            }
            });
            Entry EntryMain;
            // IsEnabled is copied once from ViewModel.IsControlEnabled rather than bound, so a
            // later change to that flag does not reach controls that are already built.
            grid.Children.Add(EntryMain = new CustomEntry
            {
                MaxLength = 1000,
                IsEnabled = this.ViewModel.IsControlEnabled,
            }, 0, 0);
            // This path binding has no source, so it resolves against the BindingContext the
            // StackLayout inherits once it is placed in the cell. TwoWay writes each edit back to
            // TextValue.
            EntryMain.SetBinding(Entry.TextProperty, nameof(QuestionListViewItem.TextValue), BindingMode.TwoWay);
            EntryMain.SetBinding(VisualElement.WidthRequestProperty, nameof(QuestionListViewItem.ControlWidth), BindingMode.OneWay);
            EntryMain.TextColor = Color.Black;

            // The event is named by a string, so a misspelt or renamed event is not caught at
            // compile time.
            var behavior = new EventToCommandBehavior
            {
                EventName = "Unfocused",
                UseInputParameter = true
            };
            // The command is read from MainListView's own BindingContext rather than the cell's,
            // because the cell's context is the item model. The path is evaluated again if
            // MainListView's BindingContext changes.
            behavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: MainListView));
            // A Binding with a Source and no path yields the source object itself, so the command
            // receives the cell's model. That object is captured when this line runs, so
            // parent.BindingContext must already be set, and a later change to it is not followed.
            var bindingSource = new Binding() { Source = parent.BindingContext };
            behavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, bindingSource);
            EntryMain.Behaviors.Add(behavior);
            // A top margin of 10 moves the unit text down to line up with the entry's text.
            var label = new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, 10, 0, 0)
            };
            label.SetBinding(Label.TextProperty, nameof(QuestionListViewItem.UnitOfMeasure), BindingMode.OneWay);
            grid.Children.Add(label, 1, 0);
            return stackLayout;
        }
        /// <summary>
        /// Puts one entry straight into the StackLayout, with no grid, unit label or width binding.
        /// The entry reads and writes EditorText, and like the other builders it reports loss of
        /// focus through EntryUnfocusedCommand.
        /// </summary>
        private StackLayout CreateEditorControl(Grid parent)
        {
            var stackLayout = new StackLayout();
            CustomEntry EntryMain;
            stackLayout.Children.Add(EntryMain = new CustomEntry
            {
                MaxLength = 1000,
                IsEnabled = this.ViewModel.IsControlEnabled,
            });
            EntryMain.SetBinding(Entry.TextProperty, nameof(QuestionListViewItem.EditorText), BindingMode.TwoWay);
            EntryMain.TextColor = Color.Black;

            var behavior = new EventToCommandBehavior
            {
                EventName = "Unfocused",
                UseInputParameter = true
            };
            behavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: MainListView));
            // As in every builder, the parameter is the parent's model object captured at build
            // time, not a live binding to the parent.
            var bindingSource = new Binding() { Source = parent.BindingContext };
            behavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, bindingSource);
            EntryMain.Behaviors.Add(behavior);
            return stackLayout;
        }
        /// <summary>
        /// Uses the same layout as the text builder, but with a numeric keyboard and FloatValue as
        /// the target.
        /// </summary>
        private StackLayout CreateFloatControl(Grid parent)
        {
            var stackLayout = new StackLayout();
            Grid grid;
            stackLayout.Children.Add(grid = new Grid
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(0),
                Style = Application.Current.Resources["NoPaddingCellGridStyle"] as Style,
                ColumnDefinitions = {
                            new ColumnDefinition { Width = GridLength.Auto },
                             new ColumnDefinition { Width = GridLength.Star }
                            }
            });
            Entry EntryMain;
            grid.Children.Add(EntryMain = new CustomEntry
            {
                MaxLength = 1000,
                IsEnabled = this.ViewModel.IsControlEnabled,
                Keyboard = Keyboard.Numeric
            }, 0, 0);
            // FloatConverter sits between the entry's string and FloatValue in both directions, so
            // what reaches the model depends on how that converter parses the typed text.
            EntryMain.SetBinding(Entry.TextProperty, nameof(QuestionListViewItem.FloatValue), BindingMode.TwoWay, new FloatConverter());
            EntryMain.SetBinding(VisualElement.WidthRequestProperty, nameof(QuestionListViewItem.ControlWidth), BindingMode.OneWay);
            EntryMain.TextColor = Color.Black;

            var behavior = new EventToCommandBehavior
            {
                EventName = "Unfocused",
                UseInputParameter = true
            };
            behavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: MainListView));
            var bindingSource = new Binding() { Source = parent.BindingContext };
            behavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, bindingSource);
            EntryMain.Behaviors.Add(behavior);
            var label = new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, 10, 0, 0)
            };
            label.SetBinding(Label.TextProperty, nameof(QuestionListViewItem.UnitOfMeasure), BindingMode.OneWay);
            grid.Children.Add(label, 1, 0);
            return stackLayout;
        }
        /// <summary>
        /// Uses the same layout as the float builder, but targets IntegerValue and caps input at 20
        /// characters instead of 1000.
        /// </summary>
        private StackLayout CreateNumberControl(Grid parent)
        {
            var stackLayout = new StackLayout();
            Grid grid;
            stackLayout.Children.Add(grid = new Grid
            {
                BackgroundColor = Color.White,
                Padding  = new Thickness(0),
                Style = Application.Current.Resources["NoPaddingCellGridStyle"] as Style,
                ColumnDefinitions = {
                            new ColumnDefinition { Width = GridLength.Auto },
                             new ColumnDefinition { Width = GridLength.Star }
                            }
            });
            Entry EntryMain;
            grid.Children.Add(EntryMain = new CustomEntry
            {
                MaxLength = 20,
                IsEnabled = this.ViewModel.IsControlEnabled,
                Keyboard = Keyboard.Numeric
            }, 0, 0);
            // IntegerConverter carries the string to IntegerValue and back. MaxLength 20 limits
            // how many characters can ever reach it.
            EntryMain.SetBinding(Entry.TextProperty, nameof(QuestionListViewItem.IntegerValue), BindingMode.TwoWay, new IntegerConverter());
            EntryMain.SetBinding(VisualElement.WidthRequestProperty, nameof(QuestionListViewItem.ControlWidth), BindingMode.OneWay);
            EntryMain.TextColor = Color.Black;

            var behavior = new EventToCommandBehavior
            {
                EventName = "Unfocused",
                UseInputParameter = true
            };
            behavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: MainListView));
            var bindingSource = new Binding() { Source = parent.BindingContext };
            behavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, bindingSource);
            EntryMain.Behaviors.Add(behavior);
            
            var label = new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, 10, 0, 0)
            };
            label.SetBinding(Label.TextProperty, nameof(QuestionListViewItem.UnitOfMeasure), BindingMode.OneWay);
            grid.Children.Add(label, 1, 0);

            return stackLayout;
        }

        /// <summary>
        /// Stacks two entries in two Auto rows of a single column. Row 0 edits QuestionText, so the
        /// user writes the question itself, and row 1 holds the answer in TextValue.
        /// </summary>
        private StackLayout CreateUserDefinedControl(Grid parent)
        {
            var stackLayout = new StackLayout();
            Grid grid;
            stackLayout.Children.Add(grid = new Grid
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(0),
                Style = Application.Current.Resources["NoPaddingCellGridStyle"] as Style,
                RowDefinitions = {

                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                            }
            });
            Entry EntryMain;
            grid.Children.Add(EntryMain = new CustomEntry
            {
                MaxLength = 1000,
                IsEnabled = this.ViewModel.IsControlEnabled
            }, 0, 0);
            // Because this binding is TwoWay on QuestionText, edits here replace the question
            // wording in the cell model rather than filling an answer field.
            EntryMain.SetBinding(Entry.TextProperty, nameof(QuestionListViewItem.QuestionText), BindingMode.TwoWay);
            EntryMain.TextColor = Color.Black;

            var behavior = new EventToCommandBehavior
            {
                EventName = "Unfocused",
                UseInputParameter = true
            };
            behavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: MainListView));
            var bindingSource = new Binding() { Source = parent.BindingContext };
            behavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, bindingSource);
            EntryMain.Behaviors.Add(behavior);
            Entry Entry1;
            grid.Children.Add(Entry1 = new CustomEntry
            {
                MaxLength = 1000,
                IsEnabled = this.ViewModel.IsControlEnabled
            }, 0, 1);
            Entry1.SetBinding(Entry.TextProperty, nameof(QuestionListViewItem.TextValue), BindingMode.TwoWay);
            Entry1.TextColor = Color.Black;

            // This second behavior is wired exactly like the first. Both entries pass the same
            // cell model to EntryUnfocusedCommand.
            var behavior1 = new EventToCommandBehavior
            {
                EventName = "Unfocused",
                UseInputParameter = true
            };
            behavior1.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: MainListView));
            var bindingSource1 = new Binding() { Source = parent.BindingContext };
            behavior1.SetBinding(EventToCommandBehavior.CommandParameterProperty, bindingSource1);
            Entry1.Behaviors.Add(behavior1);

            return stackLayout;
        }

        /// <summary>
        /// Lays out a from/to range on one row of five columns: 0 is the from entry, 1 its unit, 2
        /// a dash, 3 the to entry and 4 the second unit. The last column is Star and takes any
        /// leftover width.
        /// </summary>
        private StackLayout CreateRangeTextControl(Grid parent)
        {
            var stackLayout = new StackLayout();
            Grid grid;
            stackLayout.Children.Add(grid = new Grid
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(0),
                Style = Application.Current.Resources["NoPaddingCellGridStyle"] as Style,
                ColumnDefinitions = {
                            new ColumnDefinition { Width = GridLength.Auto },
                            new ColumnDefinition { Width = GridLength.Auto },
                            new ColumnDefinition { Width = GridLength.Auto },
                            new ColumnDefinition { Width = GridLength.Auto },
                            new ColumnDefinition { Width = GridLength.Star }
                            }
            });
            Entry EntryMain;
            // A fixed WidthRequest of 100, instead of a ControlWidth binding, keeps both range
            // entries the same size. MaxLength 50 caps each end of the range.
            grid.Children.Add(EntryMain = new CustomEntry
            {
                MaxLength = 50,
                IsEnabled = this.ViewModel.IsControlEnabled,
                WidthRequest = 100
            }, 0, 0);
            // RangeTextFrom and RangeTextTo are stored as plain text with no converter, so nothing
            // here checks that they are numbers or that the from value is not above the to value.
            EntryMain.SetBinding(Entry.TextProperty, nameof(QuestionListViewItem.RangeTextFrom), BindingMode.TwoWay);
            EntryMain.TextColor = Color.Black;

            var behavior = new EventToCommandBehavior
            {
                EventName = "Unfocused",
                UseInputParameter = true
            };
            behavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: MainListView));
            var bindingSource = new Binding() { Source = parent.BindingContext };
            behavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, bindingSource);
            EntryMain.Behaviors.Add(behavior);

            // Column 3 comes after the dash in column 2, so the row reads from, unit, dash, to,
            // unit.
            Entry Entry2;
            grid.Children.Add(Entry2 = new CustomEntry
            {
                MaxLength = 50,
                IsEnabled = this.ViewModel.IsControlEnabled,
                WidthRequest = 100
            }, 3, 0);
            Entry2.SetBinding(Entry.TextProperty, nameof(QuestionListViewItem.RangeTextTo), BindingMode.TwoWay);
            Entry2.TextColor = Color.Black;

            var behavior1 = new EventToCommandBehavior
            {
                EventName = "Unfocused",
                UseInputParameter = true
            };
            behavior1.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: MainListView));
            var bindingSource1 = new Binding() { Source = parent.BindingContext };
            behavior1.SetBinding(EventToCommandBehavior.CommandParameterProperty, bindingSource1);
            Entry2.Behaviors.Add(behavior1);
            var label = new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, 10, 0, 0)
            };
            label.SetBinding(Label.TextProperty, nameof(QuestionListViewItem.UnitOfMeasure), BindingMode.OneWay);
            // The first unit label sits in column 1, between the from entry and the dash.
            grid.Children.Add(label, 1, 0);
            var label1 = new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, 10, 0, 0)
            };
            // Both unit labels bind the same UnitOfMeasure, so the two ends of the range always
            // show the same unit.
            label1.SetBinding(Label.TextProperty, nameof(QuestionListViewItem.UnitOfMeasure), BindingMode.OneWay);
            grid.Children.Add(label1, 4, 0);
            // The dash is fixed text with no binding. It is added last, but the column index
            // passed to Add sets its position, not the order of adding.
            grid.Children.Add(new Label
            {
                Text= "-",
                TextColor = Color.Blue,
                Margin = new Thickness(15, 10, 15, 0),
                FontSize=20,
                FontAttributes = FontAttributes.Bold
            }, 2, 0);
            return stackLayout;
        }
    }
}
