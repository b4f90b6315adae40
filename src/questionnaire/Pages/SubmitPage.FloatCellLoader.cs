/*
 * Builds, in code, the list cell for a numeric question: a frame that draws a bound border around
 * a white grid holding an optional section header, a bold tappable question and a row showing the
 * value with its unit. Styles and the float converter are looked up by key, first through the
 * elements in parentValues and then in the application's resources. The tap command is found by
 * name through the name scopes of those same elements. Each call to LoadDataTemplate returns a new
 * cell with its own name scope.
 */
#pragma warning disable 1591

namespace Questionnaire.Core.Pages {
    using System;
    using System.Collections.Generic;
    using Xamarin.Forms;
    
    
    public partial class SubmitPage : Questionnaire.Core.Pages.BasePage<Questionnaire.Core.ViewModels.SubmitViewModel> {
        
        private sealed partial class FloatQuestionTemplate
        {
            internal object LoadDataTemplate()
            {
                var cell = new Xamarin.Forms.ViewCell();
                // A separate name scope per cell keeps names registered inside one cell apart from
                // the page and from the other cells.
                Xamarin.Forms.Internals.NameScope.SetNameScope(cell, new Xamarin.Forms.Internals.NameScope());
                var frame = new Xamarin.Forms.Frame();
                frame.Style = (Xamarin.Forms.Style)FindResource("ItemFrameStyle");
                // Padding takes the border width and the frame background takes the border colour,
                // so the white inner grid leaves a coloured band of that width showing around it
                // as the visible border.
                frame.SetBinding(Xamarin.Forms.Layout.PaddingProperty, new Xamarin.Forms.Binding()
                {
                    Path = "FrameBorderWidth",
                });
                frame.SetBinding(Xamarin.Forms.Layout.BackgroundColorProperty, new Xamarin.Forms.Binding()
                {
                    Path = "FrameBorderColor",
                });
                var cellGrid = new Xamarin.Forms.Grid();
                cellGrid.Style = (Xamarin.Forms.Style)FindResource("CellGridStyle");
                cellGrid.BackgroundColor = global::Xamarin.Forms.Color.White;
                var contentStack = new Xamarin.Forms.StackLayout();
                contentStack.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Fill;
                var headerStack = new Xamarin.Forms.StackLayout();
                // The header row shows only for items whose DisplaySectionHeader is true.
                headerStack.SetBinding(Xamarin.Forms.StackLayout.IsVisibleProperty, new Xamarin.Forms.Binding()
                {
                    Path = "DisplaySectionHeader",
                });
                headerStack.Style = (Xamarin.Forms.Style)FindResource("QuestionHeaderStyle");
                var headerLabel = new Xamarin.Forms.Label();
                headerLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Xamarin.Forms.Binding()
                {
                    Path = "SectionHeader",
                });
                headerLabel.Style = (Xamarin.Forms.Style)FindResource("HeaderLabelStyle");
                headerStack.Children.Add(headerLabel);
                contentStack.Children.Add(headerStack);
                var questionGrid = new Xamarin.Forms.Grid();
                // Zero padding and margin let the question grid sit flush in the first column of
                // the cell grid.
                questionGrid.SetValue(Xamarin.Forms.Grid.ColumnProperty, 0);
                questionGrid.SetValue(Xamarin.Forms.Grid.PaddingProperty, new Xamarin.Forms.Thickness(0D));
                questionGrid.SetValue(Xamarin.Forms.View.MarginProperty, new Xamarin.Forms.Thickness(0D));
                var firstRow = new Xamarin.Forms.RowDefinition();
                // Both rows are Auto, so each takes the height of its content: the question on row
                // 0 and the answer on row 1.
                firstRow.SetValue(Xamarin.Forms.RowDefinition.HeightProperty, new Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                ((Xamarin.Forms.DefinitionCollection<Xamarin.Forms.RowDefinition>)(questionGrid.GetValue(Xamarin.Forms.Grid.RowDefinitionsProperty))).Add(firstRow);
                var secondRow = new Xamarin.Forms.RowDefinition();
                secondRow.SetValue(Xamarin.Forms.RowDefinition.HeightProperty, new Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                ((Xamarin.Forms.DefinitionCollection<Xamarin.Forms.RowDefinition>)(questionGrid.GetValue(Xamarin.Forms.Grid.RowDefinitionsProperty))).Add(secondRow);
                var questionLabel = new Xamarin.Forms.Label();
                questionLabel.SetValue(Xamarin.Forms.Grid.RowProperty, 0);
                questionLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Xamarin.Forms.Binding()
                {
                    Path = "Question",
                });
                questionLabel.SetValue(Xamarin.Forms.Label.FontAttributesProperty, new Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Bold"));
                var questionTap = new Xamarin.Forms.TapGestureRecognizer();
                // The cell's binding context is the list item, so the command is read from the
                // BindingContext of the element named MainListView instead.
                questionTap.SetBinding(Xamarin.Forms.TapGestureRecognizer.CommandProperty, new Xamarin.Forms.Binding()
                {
                    Source = FindReference("MainListView"),
                    Path = "BindingContext.QuestionLabelCommand",
                });
                // A binding with no path yields the cell's own binding context, so the tapped item
                // is passed to the command as its parameter.
                questionTap.SetBinding(Xamarin.Forms.TapGestureRecognizer.CommandParameterProperty, new Xamarin.Forms.Binding());
                questionLabel.GestureRecognizers.Add(questionTap);
                questionGrid.Children.Add(questionLabel);
                var answerStack = new Xamarin.Forms.StackLayout();
                answerStack.SetValue(Xamarin.Forms.Grid.RowProperty, 1);
                // The value row appears only while the item's IsExpanded is true.
                answerStack.SetBinding(Xamarin.Forms.StackLayout.IsVisibleProperty, new Xamarin.Forms.Binding()
                {
                    Path = "IsExpanded",
                });
                var valueStack = new Xamarin.Forms.StackLayout();
                valueStack.SetValue(Xamarin.Forms.StackLayout.OrientationProperty, Xamarin.Forms.StackOrientation.Horizontal);
                valueStack.SetValue(Xamarin.Forms.StackLayout.HorizontalOptionsProperty, Xamarin.Forms.LayoutOptions.Start);
                var valueEntry = new Xamarin.Forms.Entry();
                // FloatConverter turns FloatValue into the text shown in the entry.
                valueEntry.SetBinding(Xamarin.Forms.Entry.TextProperty, new Xamarin.Forms.Binding()
                {
                    Converter = (Xamarin.Forms.IValueConverter)FindResource("FloatConverter"),
                    Mode = Xamarin.Forms.BindingMode.TwoWay,
                    Path = "FloatValue",
                });
                valueEntry.SetValue(Xamarin.Forms.StackLayout.WidthRequestProperty, 200D);
                valueEntry.SetValue(Xamarin.Forms.Entry.MaxLengthProperty, 20);
                // With the entry disabled, the value is shown but cannot be edited in this cell.
                valueEntry.SetValue(Xamarin.Forms.Entry.IsEnabledProperty, false);
                valueStack.Children.Add(valueEntry);
                var unitLabel = new Xamarin.Forms.Label();
                unitLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Xamarin.Forms.Binding()
                {
                    Path = "UnitOfMeasure",
                });
                unitLabel.SetValue(Xamarin.Forms.Label.FontAttributesProperty, new Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Bold"));
                // A left and top margin of 10 sets the unit a little apart from the entry and
                // lower than its top.
                unitLabel.SetValue(Xamarin.Forms.StackLayout.MarginProperty, new Xamarin.Forms.Thickness(10D, 10D, 0D, 0D));
                valueStack.Children.Add(unitLabel);
                answerStack.Children.Add(valueStack);
                questionGrid.Children.Add(answerStack);
                contentStack.Children.Add(questionGrid);
                cellGrid.Children.Add(contentStack);
                // The tree is put together from the inside out: the content stack goes into the
                // white grid, the grid into the frame, and the frame becomes the cell's view.
                frame.Content = cellGrid;
                cell.View = frame;
                return cell;
            }

            /// <summary>
            /// Walks parentValues in order and returns the first match found in a VisualElement's
            /// Resources; entries that are not visual elements are skipped. If none has the key,
            /// the application's resources are tried. A key found nowhere throws
            /// KeyNotFoundException, which aborts building the whole cell.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is Xamarin.Forms.VisualElement element && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                if (Xamarin.Forms.Application.Current != null && Xamarin.Forms.Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Checks the name scope of each bindable entry in parentValues in order and returns
            /// the first object registered under the name. Entries without a scope are passed over
            /// through the null check. If no scope holds the name, KeyNotFoundException is thrown.
            /// The new cell's own scope is not searched.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is Xamarin.Forms.BindableObject bindable)
                    {
                        var scope = Xamarin.Forms.Internals.NameScope.GetNameScope(bindable);
                        var found = scope?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                throw new KeyNotFoundException($"Can not find the object referenced by `{name}`");
            }
        }
    }
}
#pragma warning restore 1591
