using System;
using Questionnaire.Core.ViewModels;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Questionnaire.Core.Helpers;
using Questionnaire.Core.ViewModels.QuestionnaireViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.Fusion;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {
        private object GetTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private Binding ListViewCommandBinding(string commandName)
        {
            return new Binding("BindingContext." + commandName, source: MainListView);
        }

        private DataTemplate CreateQuestionItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // Section header
                var headerGrid = new Grid
                {
                    Style = (Style)GetTemplateResource("QuestionHeaderStyle"),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                headerGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
                headerGrid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("SectionNA", converter: (IValueConverter)GetTemplateResource("SectionNABGColorConverter")));

                var sectionLabel = new Label
                {
                    Style = (Style)GetTemplateResource("HeaderLabelStyle"),
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(0, 3, 0, 0)
                };
                Grid.SetColumn(sectionLabel, 0);
                sectionLabel.SetBinding(Label.TextProperty, new Binding("SectionHeader"));
                var sectionTap = new TapGestureRecognizer();
                sectionTap.SetBinding(TapGestureRecognizer.CommandProperty, ListViewCommandBinding("SectionLabelCommand"));
                sectionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                sectionLabel.GestureRecognizers.Add(sectionTap);
                headerGrid.Children.Add(sectionLabel);

                var sectionNAButton = new ImageButton
                {
                    Style = (Style)GetTemplateResource("ButtonIconStyle")
                };
                Grid.SetColumn(sectionNAButton, 1);
                sectionNAButton.SetBinding(ImageButton.SourceProperty,
                    new Binding("SectionNA", converter: (IValueConverter)GetTemplateResource("NAImageConverter")));
                sectionNAButton.SetBinding(ImageButton.CommandProperty, ListViewCommandBinding("ChangeSectionNACommand"));
                sectionNAButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                headerGrid.Children.Add(sectionNAButton);

                var editSectionButton = new ImageButton
                {
                    Source = "edit.png",
                    Style = (Style)GetTemplateResource("ButtonIconStyle")
                };
                Grid.SetColumn(editSectionButton, 2);
                editSectionButton.SetBinding(ImageButton.CommandProperty, ListViewCommandBinding("EditSectionCommand"));
                editSectionButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                headerGrid.Children.Add(editSectionButton);

                // Question body
                var questionGrid = new Grid
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(8) },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                Grid.SetColumn(questionGrid, 0);

                var naButton = new ImageButton
                {
                    Style = (Style)GetTemplateResource("ButtonIcon28Style"),
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(naButton, 0);
                Grid.SetColumn(naButton, 0);
                naButton.SetBinding(ImageButton.SourceProperty,
                    new Binding("NotApplicable", converter: (IValueConverter)GetTemplateResource("NAImageConverter")));
                naButton.SetBinding(ImageButton.CommandProperty, ListViewCommandBinding("ChangeNACommand"));
                naButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                questionGrid.Children.Add(naButton);

                var questionBar = new StackLayout();
                Grid.SetRow(questionBar, 0);
                Grid.SetColumn(questionBar, 1);
                questionBar.SetBinding(VisualElement.BackgroundColorProperty, new Binding("QuestionBarBackground"));
                questionGrid.Children.Add(questionBar);

                var questionLabel = new Label
                {
                    Style = (Style)GetTemplateResource("LabelWithThemeStyle")
                };
                Grid.SetRow(questionLabel, 0);
                Grid.SetColumn(questionLabel, 2);
                questionLabel.SetBinding(Label.TextProperty, new Binding("Question"));
                var questionTap = new TapGestureRecognizer();
                questionTap.Tapped += TapGestureRecognizer_Tapped;
                questionTap.SetBinding(TapGestureRecognizer.CommandProperty, ListViewCommandBinding("QuestionLabelCommand"));
                questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                questionLabel.GestureRecognizers.Add(questionTap);
                questionGrid.Children.Add(questionLabel);

                var answerLabel = new Label
                {
                    Style = (Style)GetTemplateResource("LabelWithThemeStyle")
                };
                Grid.SetRow(answerLabel, 1);
                Grid.SetColumn(answerLabel, 2);
                answerLabel.SetBinding(Label.TextProperty, new Binding("EditorTextReadOnly"));
                answerLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowOptionAnswer"));
                questionGrid.Children.Add(answerLabel);

                var commentLabel = new Label
                {
                    Style = (Style)GetTemplateResource("LabelWithThemeStyle")
                };
                Grid.SetRow(commentLabel, 2);
                Grid.SetColumn(commentLabel, 2);
                commentLabel.SetBinding(Label.TextProperty, new Binding("CommentText"));
                commentLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowComment"));
                questionGrid.Children.Add(commentLabel);

                var confirmLayout = new StackLayout();
                Grid.SetRow(confirmLayout, 3);
                Grid.SetColumn(confirmLayout, 0);
                Grid.SetColumnSpan(confirmLayout, 3);
                confirmLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ConfirmDefAnswer"));

                var confirmGroup = new BindableButtonGroup
                {
                    MinimumWidth = 140,
                    VerticalOptions = LayoutOptions.Start
                };
                confirmGroup.SetBinding(BindableButtonGroup.RadioOrientationProperty, new Binding("RadioOrientation"));
                confirmGroup.SetValue(BindableButtonGroup.UnansweredItemsDelimitedProperty, "0");
                confirmGroup.SetValue(BindableButtonGroup.UnansweredSelectedBackgroundColorProperty, Color.FromRgb(255, 223, 117));
                confirmGroup.SetValue(BindableButtonGroup.SelectedBackgroundColorProperty, Color.FromRgb(184, 224, 180));
                confirmGroup.SetValue(BindableButtonGroup.UnselectedBackgroundColorProperty, Color.Silver);
                confirmGroup.SetValue(BindableButtonGroup.SelectedLabelColorProperty, Color.Black);
                confirmGroup.SetValue(BindableButtonGroup.UnselectedLabelColorProperty, Color.Black);
                confirmGroup.SetBinding(BindableButtonGroup.SelectedIndexProperty, new Binding("ConfirmAnswerSelIndex", BindingMode.TwoWay));
                confirmGroup.SetBinding(BindableButtonGroup.ItemsSourceProperty, new Binding("ConfirmChoices"));
                confirmLayout.Children.Add(confirmGroup);
                questionGrid.Children.Add(confirmLayout);

                // Action icons
                var iconGrid = new Grid
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(26) }
                    }
                };
                Grid.SetColumn(iconGrid, 1);

                var requiredButton = new ImageButton
                {
                    Style = (Style)GetTemplateResource("ButtonIconStyle")
                };
                Grid.SetColumn(requiredButton, 0);
                requiredButton.SetBinding(ImageButton.SourceProperty,
                    new Binding("Incomplete", converter: (IValueConverter)GetTemplateResource("RequiredControlIconConverter")));
                requiredButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Mandatory"));
                iconGrid.Children.Add(requiredButton);

                var failedButton = new ImageButton
                {
                    Style = (Style)GetTemplateResource("ButtonIconStyle")
                };
                Grid.SetColumn(failedButton, 1);
                failedButton.SetBinding(ImageButton.SourceProperty, new Binding("FailedImageFile"));
                failedButton.SetBinding(ImageButton.CommandProperty, ListViewCommandBinding("GotoFailedReasonCommand"));
                failedButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(failedButton);

                var notesButton = new ImageButton
                {
                    Style = (Style)GetTemplateResource("ButtonIconStyle")
                };
                Grid.SetColumn(notesButton, 2);
                notesButton.SetBinding(ImageButton.SourceProperty, new Binding("NoteImageFile"));
                notesButton.SetBinding(ImageButton.CommandProperty, ListViewCommandBinding("GotoNotesCommand"));
                notesButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(notesButton);

                var cameraButton = new ImageButton
                {
                    Style = (Style)GetTemplateResource("ButtonIconStyle")
                };
                Grid.SetColumn(cameraButton, 3);
                cameraButton.SetBinding(ImageButton.SourceProperty, new Binding("CameraImageFile"));
                cameraButton.SetBinding(ImageButton.CommandProperty, ListViewCommandBinding("GotoImageCommand"));
                cameraButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(cameraButton);

                var quickPhotoButton = new ImageButton
                {
                    Source = "cameraflash.png",
                    Style = (Style)GetTemplateResource("ButtonIconStyle")
                };
                Grid.SetColumn(quickPhotoButton, 4);
                quickPhotoButton.SetBinding(ImageButton.CommandProperty, ListViewCommandBinding("QuickPhotoCommand"));
                quickPhotoButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(quickPhotoButton);

                var bodyGrid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };
                bodyGrid.Children.Add(questionGrid);
                bodyGrid.Children.Add(iconGrid);

                var bodyLayout = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.White
                };
                bodyLayout.Children.Add(bodyGrid);

                var itemFrame = new Frame
                {
                    Style = (Style)GetTemplateResource("ItemFrameStyle"),
                    Content = bodyLayout
                };
                itemFrame.SetBinding(Layout.PaddingProperty, new Binding("FrameBorderWidth"));
                itemFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FrameBorderColor"));
                itemFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowSection"));

                var itemLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0)
                };
                itemLayout.Children.Add(headerGrid);
                itemLayout.Children.Add(itemFrame);

                var cellGrid = new Grid
                {
                    Style = (Style)GetTemplateResource("CellGridStyle"),
                    BackgroundColor = Color.White
                };
                cellGrid.Children.Add(itemLayout);

                return new ViewCell { View = cellGrid };
            });
        }
    }
}
