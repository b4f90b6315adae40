using Plugin.Media;
using Plugin.Media.Abstractions;
using Questionnaire.Core.Controls;
using Questionnaire.Core.Interfaces;
using Questionnaire.Core.Models.Enums;
using Questionnaire.Core.Pages;
using Questionnaire.Core.Models.Domain;
using Questionnaire.Core.Services;
using Questionnaire.Core.Almetix;
using Questionnaire.Core.ViewModels;
using Syncfusion.SfListView.XForms;
using Xamarin.Forms;

using Plugin.MetaMedia;
using Plugin.MetaMedia.Enums;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.DataModel;
using Questionnaire.Core.Tools;
using SkiaSharp;
using ActivityStreamRequest = Questionnaire.Core.Tools.ActivityStreamRequest;

using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
	public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
	{
        #region Private Fields
        private bool isRefreshing = false;
        private double screenWidth;
        private double screenHeight;
        
        private bool _refreshIndicatorReruired;
        
        #endregion

        private T GetTemplateResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }

        private DataTemplate CreateFloatQuestionItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var sectionHeaderGrid = new Grid
                {
                    Style = GetTemplateResource<Style>("QuestionHeaderStyle"),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                sectionHeaderGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
                sectionHeaderGrid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("SectionNA", converter: GetTemplateResource<IValueConverter>("SectionNABGColorConverter")));

                var sectionHeaderLabel = new Label
                {
                    Style = GetTemplateResource<Style>("HeaderLabelStyle"),
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(0, 3, 0, 0)
                };
                Grid.SetColumn(sectionHeaderLabel, 0);
                sectionHeaderLabel.SetBinding(Label.TextProperty, new Binding("SectionHeader"));
                var sectionLabelTap = new TapGestureRecognizer();
                sectionLabelTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.SectionLabelCommand", source: MainListView));
                sectionLabelTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                sectionHeaderLabel.GestureRecognizers.Add(sectionLabelTap);
                sectionHeaderGrid.Children.Add(sectionHeaderLabel);

                var sectionNAButton = new ImageButton
                {
                    Style = GetTemplateResource<Style>("ButtonIconStyle")
                };
                Grid.SetColumn(sectionNAButton, 1);
                sectionNAButton.SetBinding(ImageButton.SourceProperty,
                    new Binding("SectionNA", converter: GetTemplateResource<IValueConverter>("NAImageConverter")));
                sectionNAButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.ChangeSectionNACommand", source: MainListView));
                sectionNAButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                sectionHeaderGrid.Children.Add(sectionNAButton);

                var editSectionButton = new ImageButton
                {
                    Source = ImageSource.FromFile("edit.png"),
                    Style = GetTemplateResource<Style>("ButtonIconStyle")
                };
                Grid.SetColumn(editSectionButton, 2);
                editSectionButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.EditSectionCommand", source: MainListView));
                editSectionButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                sectionHeaderGrid.Children.Add(editSectionButton);

                var questionLabel = new Label
                {
                    Style = GetTemplateResource<Style>("LabelWithThemeStyle")
                };
                questionLabel.SetBinding(Label.TextProperty, new Binding("Question"));

                var valueLabel = new Label
                {
                    Style = GetTemplateResource<Style>("LabelWithThemeStyle"),
                    Margin = new Thickness(30, 0, 0, 0)
                };
                valueLabel.SetBinding(Label.TextProperty, new Binding("FloatValue"));

                var unitLabel = new Label
                {
                    Style = GetTemplateResource<Style>("LabelWithThemeStyle")
                };
                unitLabel.SetBinding(Label.TextProperty, new Binding("UnitOfMeasure"));

                var answerStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { questionLabel, valueLabel, unitLabel }
                };
                Grid.SetColumn(answerStack, 2);

                var answerGrid = new Grid
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(30) },
                        new ColumnDefinition { Width = new GridLength(8) },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                Grid.SetColumn(answerGrid, 0);
                answerGrid.Children.Add(answerStack);

                var itemFrame = new Frame
                {
                    Style = GetTemplateResource<Style>("ItemFrameStyle"),
                    Content = new StackLayout
                    {
                        Margin = new Thickness(0),
                        Padding = new Thickness(0),
                        BackgroundColor = Color.White,
                        Children = { answerGrid }
                    }
                };
                itemFrame.SetBinding(Layout.PaddingProperty, new Binding("FrameBorderWidth"));
                itemFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FrameBorderColor"));
                itemFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowSection"));

                var cellGrid = new Grid
                {
                    Style = GetTemplateResource<Style>("CellGridStyle"),
                    BackgroundColor = Color.White
                };
                cellGrid.Children.Add(new StackLayout
                {
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0),
                    Children = { sectionHeaderGrid, itemFrame }
                });

                return new ViewCell { View = cellGrid };
            });
        }
    }
}
