/*
 * Builds, in code, a list cell for one questionnaire item: a coloured frame around a white grid
 * holding an optional section header, the question text in bold and a strip of four image buttons.
 * LoadDataTemplate creates every view first, sets styles, bindings and commands on each, then
 * nests them from the inside out and returns the ViewCell. Style lookups and the MainListView
 * reference go through ProvideValue, which gives each markup extension the chain of enclosing
 * objects, the cell's name scope, a prefix resolver and position info.
 */
namespace Questionnaire.Core.Pages {
    using System;
    using System.Reflection;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms.Xaml.Internals;


    public partial class CustomDataTemplate : ResourceDictionary {

        private sealed partial class ImageControlTemplateLoader {

            /// <summary>
            /// Views are created up front but attached to their parents only at the end, so Parent
            /// is still unset during every style lookup below; that is why each ProvideValue call
            /// spells out the ancestor chain by hand.
            /// </summary>
            internal object LoadDataTemplate() {
                var viewCell = new ViewCell();
                var nameScope = new NameScope();
                // The scope is attached to the cell and the same instance is passed to every
                // ProvideValue call, so all reference lookups share one scope.
                NameScope.SetNameScope(viewCell, nameScope);

                var frame = new Frame();
                var gridFrame = new Grid();
                var layoutMain = new StackLayout();
                var sectionrow1 = new StackLayout();
                var row1label = new Label();
                var grid = new Grid();
                var row2label = new Label();
                var gridBtns = new Grid();
                var notApplicableButton = new Button();
                var failedButton = new Button();
                var notesButton = new Button();
                var cameraButton = new Button();
                // PropertyInfo for BindingExtension.Source, used as the target property when the
                // MainListView reference is resolved into each command binding's source.
                var sourceProperty = typeof(BindingExtension).GetRuntimeProperty("Source");

                // Each call lists the styled element first, then its ancestors innermost to
                // outermost, ending at viewCell; ProvideValue places these ahead of parentValues,
                // so this order is the order the extension sees.
                frame.Style = (Style)ProvideValue(new StaticResourceExtension { Key = "ItemFrameStyle" }, VisualElement.StyleProperty, nameScope, 725, 28,
                    frame, viewCell);
                // The inner grid is white and fills the frame except for its padding, so the
                // padding shows as a border whose width and colour follow the item's
                // FrameBorderWidth and FrameBorderColor.
                frame.SetBinding(Layout.PaddingProperty, new Binding("FrameBorderWidth"));
                frame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FrameBorderColor"));

                gridFrame.Style = (Style)ProvideValue(new StaticResourceExtension { Key = "CellGridStyle" }, VisualElement.StyleProperty, nameScope, 726, 31,
                    gridFrame, frame, viewCell);
                gridFrame.BackgroundColor = Color.White;

                layoutMain.VerticalOptions = LayoutOptions.Start;

                // When DisplaySectionHeader is false, the whole header row is hidden and the
                // StackLayout gives it no space.
                sectionrow1.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
                sectionrow1.Style = (Style)ProvideValue(new StaticResourceExtension { Key = "QuestionHeaderStyle" }, VisualElement.StyleProperty, nameScope, 728, 89,
                    sectionrow1, layoutMain, gridFrame, frame, viewCell);
                row1label.SetBinding(Label.TextProperty, new Binding("SectionHeader"));
                row1label.Style = (Style)ProvideValue(new StaticResourceExtension { Key = "HeaderLabelStyle" }, VisualElement.StyleProperty, nameScope, 729, 76,
                    row1label, sectionrow1, layoutMain, gridFrame, frame, viewCell);
                sectionrow1.Children.Add(row1label);
                layoutMain.Children.Add(sectionrow1);

                grid.Style = (Style)ProvideValue(new StaticResourceExtension { Key = "NoPaddingCellGridStyle" }, VisualElement.StyleProperty, nameScope, 731, 39,
                    grid, layoutMain, gridFrame, frame, viewCell);
                // The star column takes whatever width remains for the question text, and the auto
                // column sizes to the button strip, so long questions wrap instead of pushing the
                // buttons out.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                Grid.SetColumn(row2label, 0);
                row2label.SetBinding(Label.TextProperty, new Binding("Question"));
                row2label.FontAttributes = FontAttributes.Bold;
                grid.Children.Add(row2label);

                Grid.SetColumn(gridBtns, 1);
                gridBtns.Style = (Style)ProvideValue(new StaticResourceExtension { Key = "NoPaddingCellGridStyle" }, VisualElement.StyleProperty, nameScope, 737, 59,
                    gridBtns, grid, layoutMain, gridFrame, frame, viewCell);
                // Four auto columns, one per button at columns 0 to 3, and a single row fixed at
                // 26 units, so every icon shares that height.
                gridBtns.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                gridBtns.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                gridBtns.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                gridBtns.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                gridBtns.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });

                Grid.SetColumn(notApplicableButton, 0);
                // This image is fixed, converted from a file name, and only visibility is bound;
                // the other three buttons bind their image file names instead.
                notApplicableButton.SetValue(Button.ImageProperty, new FileImageSourceConverter().ConvertFromInvariantString("NA.png"));
                notApplicableButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("NotApplicable"));
                notApplicableButton.Style = (Style)ProvideValue(new StaticResourceExtension { Key = "ButtonImageStyle" }, VisualElement.StyleProperty, nameScope, 747, 121,
                    notApplicableButton, gridBtns, grid, layoutMain, gridFrame, frame, viewCell);
                gridBtns.Children.Add(notApplicableButton);

                Grid.SetColumn(failedButton, 1);
                failedButton.SetBinding(Button.ImageProperty, new Binding("FailedImageFile"));
                failedButton.Style = (Style)ProvideValue(new StaticResourceExtension { Key = "ButtonImageStyle" }, VisualElement.StyleProperty, nameScope, 749, 103,
                    failedButton, gridBtns, grid, layoutMain, gridFrame, frame, viewCell);
                // The command lives on the list view's BindingContext, not on the item, so the
                // source is the element named MainListView and Path steps into its BindingContext;
                // CommandParameter bound to "." passes the whole item to the command.
                var failedCommand = new BindingExtension { Path = "BindingContext.GotoFailedReasonCommand" };
                failedCommand.Source = ProvideValue(new ReferenceExtension { Name = "MainListView" }, sourceProperty, nameScope, 750, 49,
                    failedCommand, failedButton, gridBtns, grid, layoutMain, gridFrame, frame, viewCell);
                // Source and Path are already set, so the binding is built with a null service
                // provider.
                failedButton.SetBinding(Button.CommandProperty, ((IMarkupExtension<BindingBase>)failedCommand).ProvideValue(null));
                failedButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                gridBtns.Children.Add(failedButton);

                // Same pattern as the failed button: column 2, image from NoteImageFile,
                // GotoNotesCommand with the item as parameter.
                Grid.SetColumn(notesButton, 2);
                notesButton.SetBinding(Button.ImageProperty, new Binding("NoteImageFile"));
                notesButton.Style = (Style)ProvideValue(new StaticResourceExtension { Key = "ButtonImageStyle" }, VisualElement.StyleProperty, nameScope, 752, 101,
                    notesButton, gridBtns, grid, layoutMain, gridFrame, frame, viewCell);
                var notesCommand = new BindingExtension { Path = "BindingContext.GotoNotesCommand" };
                notesCommand.Source = ProvideValue(new ReferenceExtension { Name = "MainListView" }, sourceProperty, nameScope, 753, 49,
                    notesCommand, notesButton, gridBtns, grid, layoutMain, gridFrame, frame, viewCell);
                notesButton.SetBinding(Button.CommandProperty, ((IMarkupExtension<BindingBase>)notesCommand).ProvideValue(null));
                notesButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                gridBtns.Children.Add(notesButton);

                // Same pattern again: column 3, image from CameraImageFile, GotoImageCommand with
                // the item as parameter.
                Grid.SetColumn(cameraButton, 3);
                cameraButton.SetBinding(Button.ImageProperty, new Binding("CameraImageFile"));
                cameraButton.Style = (Style)ProvideValue(new StaticResourceExtension { Key = "ButtonImageStyle" }, VisualElement.StyleProperty, nameScope, 755, 103,
                    cameraButton, gridBtns, grid, layoutMain, gridFrame, frame, viewCell);
                var cameraCommand = new BindingExtension { Path = "BindingContext.GotoImageCommand" };
                cameraCommand.Source = ProvideValue(new ReferenceExtension { Name = "MainListView" }, sourceProperty, nameScope, 756, 49,
                    cameraCommand, cameraButton, gridBtns, grid, layoutMain, gridFrame, frame, viewCell);
                cameraButton.SetBinding(Button.CommandProperty, ((IMarkupExtension<BindingBase>)cameraCommand).ProvideValue(null));
                cameraButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                gridBtns.Children.Add(cameraButton);

                // Nesting runs from the inside out, after all styles and bindings are set, and
                // ends with the frame as the cell's view.
                grid.Children.Add(gridBtns);
                layoutMain.Children.Add(grid);
                gridFrame.Children.Add(layoutMain);
                frame.Content = gridFrame;
                viewCell.View = frame;
                return viewCell;
            }

            /// <summary>
            /// targets holds the element being set followed by its ancestors; the parentValues
            /// field of this loader is appended after them. For example, seven targets plus two
            /// parent values give nine entries, with the targets at indexes 0 to 6 and parentValues
            /// at 7 and 8.
            /// </summary>
            private object ProvideValue(IMarkupExtension extension, object targetProperty, INameScope nameScope, int line, int column, params object[] targets) {
                var values = new object[targets.Length + parentValues.Length];
                Array.Copy(targets, 0, values, 0, targets.Length);
                Array.Copy(parentValues, 0, values, targets.Length, parentValues.Length);

                // One SimpleValueTargetProvider is registered for both IProvideValueTarget and
                // IReferenceProvider, so the style lookups and the name-reference lookups see the
                // same object chain and name scope.
                var valueTarget = new SimpleValueTargetProvider(values, targetProperty, nameScope);
                var serviceProvider = new XamlServiceProvider();
                serviceProvider.Add(typeof(IProvideValueTarget), valueTarget);
                serviceProvider.Add(typeof(IReferenceProvider), valueTarget);

                // The prefix map lets IXamlTypeResolver turn a prefixed type name into a type,
                // looked up against this loader's assembly.
                var namespaces = new XmlNamespaceResolver();
                namespaces.Add("", "http://xamarin.com/schemas/2014/forms");
                namespaces.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
                namespaces.Add("custom", "clr-namespace:Questionnaire.Core.CustomControls");
                namespaces.Add("subpage", "clr-namespace:Questionnaire.Core.Pages");
                namespaces.Add("behavior", "clr-namespace:Questionnaire.Core.Behaviors");
                namespaces.Add("converter", "clr-namespace:Questionnaire.Core.Converters");
                namespaces.Add("ia", "clr-namespace:IntelliAbb.Xamarin.Controls;assembly=IntelliAbb.Xamarin.Controls");
                namespaces.Add("syncfusion1", "clr-namespace:Syncfusion.iOS.DataForm.Editors;assembly=Syncfusion.SfDataForm.XForms.iOS");
                serviceProvider.Add(typeof(IXamlTypeResolver), new XamlTypeResolver(namespaces, typeof(ImageControlTemplateLoader).GetTypeInfo().Assembly));
                // line and column are only wrapped as position info that an extension can use when
                // it reports a failure, such as a resource key that is not found.
                serviceProvider.Add(typeof(IXmlLineInfoProvider), new XmlLineInfoProvider(new XmlLineInfo(line, column)));

                // The result is returned untyped; callers cast it to Style or use it as a binding
                // Source, so a key that resolves to something other than a Style throws
                // InvalidCastException at that cast.
                return extension.ProvideValue(serviceProvider);
            }
        }
    }
}
