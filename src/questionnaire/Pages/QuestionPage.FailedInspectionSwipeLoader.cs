/*
 * Builds one swipe item in code: a vertical StackLayout that holds a Grid, which holds a second
 * Grid, which holds a "Failed Inspection" button. Styles and converters come from FindResource. It
 * searches the objects in parentValues in order, then the current application's resources. The
 * button's command comes from the element named MainListView, which FindReference looks up in
 * those objects' name scopes. Set parentValues before calling LoadDataTemplate: if it is null,
 * resources come only from the application and FindReference throws.
 */
using System.Collections.Generic;
using Questionnaire.Core.Services;
using Questionnaire.Core.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
namespace Questionnaire.Core.Pages
{
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        private sealed partial class FailedInspectionSwipeTemplateLoader
        {
            /// <summary>
            /// The objects searched, front to back, for resources and named elements; a null array
            /// skips the search.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var stackLayout = new StackLayout();
                var cellGrid = new Grid();
                var buttonGrid = new Grid();
                var failedButton = new Button();

                // Gives the new root its own name scope before the children are attached.
                NameScope.SetNameScope(stackLayout, new NameScope());

                stackLayout.Style = (Style)FindResource("SwipeStackLayoutStyle");
                stackLayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Vertical);
                stackLayout.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);

                cellGrid.Style = (Style)FindResource("SwipeCellGridStyle");

                buttonGrid.Style = (Style)FindResource("SwipeCellGridStyle");
                // The background follows the item's InspectionFailed value, mapped to a color by
                // the converter.
                buttonGrid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("InspectionFailed", converter: (IValueConverter)FindResource("FailedBGColorConverter")));

                failedButton.SetValue(Button.TextProperty, "Failed Inspection");
                failedButton.Style = (Style)FindResource("SwipeButtonTextStyle");
                failedButton.SetBinding(Button.TextColorProperty,
                    new Binding("InspectionFailed", converter: (IValueConverter)FindResource("FailedTextColorConverter")));
                // The command sits on MainListView's BindingContext rather than on the item, so
                // the binding uses that element as its source; "." then passes the item itself as
                // the parameter.
                failedButton.SetBinding(Button.CommandProperty,
                    new Binding("BindingContext.FailedInspectionCommand", source: FindReference("MainListView")));
                failedButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                // Builds the tree from the inside out, so the StackLayout returned holds
                // everything.
                buttonGrid.Children.Add(failedButton);
                cellGrid.Children.Add(buttonGrid);
                stackLayout.Children.Add(cellGrid);
                return stackLayout;
            }

            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // The first match wins, so earlier entries hide later ones and the
                        // application-level fallback.
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                        if (parent is Application application && application.Resources != null && application.Resources.TryGetValue(key, out var appValue))
                            return appValue;
                    }
                }
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var currentValue))
                    return currentValue;
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            private object FindReference(string name)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is BindableObject bindable)
                        {
                            // Objects without a name scope give null here and are passed over.
                            var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                            if (found != null)
                                return found;
                        }
                    }
                }
                // Reached when parentValues is null or no scope has the name.
                throw new KeyNotFoundException($"Can not find the object referenced by `{name}`");
            }
        }
    }
}
