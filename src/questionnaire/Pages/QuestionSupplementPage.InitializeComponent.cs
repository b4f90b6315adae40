/*
 * Builds the page's header, question and four-tab layout in code, bound by property name.
 */
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Questionnaire.Core.Converters;

namespace Questionnaire.Core.Pages {
	public partial class QuestionSupplementPage : BasePage<ViewModels.QuestionSupplementViewModel> {

		/// <summary>
		/// The Photos and PDF lists both bind to Cell.Images.
		/// </summary>
		private void InitializeComponent() {
			Style StyleOf(string key) => (Style)Application.Current.Resources[key];
			double largeFontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));

			Resources = new ResourceDictionary {
				{ "ByteArrayToImageSource", new ByteArrayToImageSource() },
				{ "NegateBooleanConverter", new NegateBooleanConverter() },
				{ "IsPdfConverter", new IsPdfConverter() },
				{ "IsImageConverter", new IsImageConverter() }
			};
			Resources.MergedDictionaries.Add(Application.Current.Resources);
			Title = "";

			var mainGrid = new Grid { Style = StyleOf("PageStyle") };
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			// Header with the project name
			var projectNameLabel = new Label { Style = StyleOf("HeaderLabelStyle") };
			projectNameLabel.SetBinding(Label.TextProperty, "ProjectName");
			var headerStack = new StackLayout {
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				BackgroundColor = Color.White
			};
			headerStack.Children.Add(projectNameLabel);
			var headerFrame = new Frame { Style = StyleOf("HeaderFrameStyle"), Content = headerStack };
			Grid.SetRow(headerFrame, 0);
			mainGrid.Children.Add(headerFrame);

			// Question
			var questionButton = new Button { Style = StyleOf("HeaderButtonLinkStyle") };
			questionButton.SetBinding(Button.TextProperty, "Cell.Question");
			var questionGrid = new Grid { Style = StyleOf("CellGridStyle") };
			questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			questionGrid.Children.Add(questionButton);
			var questionFrame = new Frame { Style = StyleOf("ItemFrameStyle"), Content = questionGrid };
			Grid.SetRow(questionFrame, 1);
			mainGrid.Children.Add(questionFrame);

			var tabView = new SfTabView { BackgroundColor = Color.White, VisibleHeaderCount = 4 };
			tabView.SetBinding(SfTabView.SelectedIndexProperty, "SelectedTabIndex");

			// Comments tab
			var commentEditor = new Editor { BackgroundColor = Color.White, MaxLength = 1000 };
			commentEditor.SetBinding(Editor.TextProperty, "TempCommentText", BindingMode.TwoWay);
			commentEditor.SetBinding(VisualElement.IsEnabledProperty, "IsControlEnabled");
			commentEditor.SetBinding(VisualElement.HeightRequestProperty, "Cell.CommentHeight");
			var commentBorder = new StackLayout { BackgroundColor = Color.Blue, Padding = new Thickness(1) };
			commentBorder.Children.Add(commentEditor);
			var commentStack = new StackLayout { BackgroundColor = Color.White };
			commentStack.Children.Add(commentBorder);
			var commentFrame = new Frame { Style = StyleOf("ItemFrameStyle"), Content = commentStack };
			Grid.SetRow(commentFrame, 0);

			var addCommentButton = new Button { Text = "Add Predefined Comments", Style = StyleOf("SectionButtonLinkStyle") };
			addCommentButton.SetBinding(VisualElement.IsEnabledProperty, "IsAddBtnEnabled");
			addCommentButton.SetBinding(Button.CommandProperty, "AddToCommentCommand");
			Grid.SetRow(addCommentButton, 0);
			var addCommentGrid = new Grid { Style = StyleOf("CellGridStyle") };
			addCommentGrid.RowDefinitions.Add(new RowDefinition { Height = 26 });
			addCommentGrid.Children.Add(addCommentButton);
			var addCommentFrame = new Frame { Style = StyleOf("ItemFrameStyle"), Content = addCommentGrid };
			Grid.SetRow(addCommentFrame, 1);

			var commentListView = new ListView { Style = StyleOf("ListViewStyle"), SelectionMode = ListViewSelectionMode.None };
			commentListView.SetBinding(ListView.ItemsSourceProperty, "CommentItemList", BindingMode.TwoWay);
			commentListView.ItemTemplate = new DataTemplate(new CommentItemTemplateLoader { root = this }.LoadDataTemplate);
			var commentListFrame = new Frame { Style = StyleOf("ItemFrameStyle"), Content = commentListView };
			Grid.SetRow(commentListFrame, 2);

			var commentsGrid = new Grid { Style = StyleOf("PageStyle") };
			commentsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			commentsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			commentsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			commentsGrid.Children.Add(commentFrame);
			commentsGrid.Children.Add(addCommentFrame);
			commentsGrid.Children.Add(commentListFrame);
			tabView.Items.Add(new SfTabItem { Title = "Comments", TitleFontSize = largeFontSize, Content = commentsGrid });

			// Photos tab
			var uploadPhotoButton = new ImageButton { Source = "uploadimg.png", Style = StyleOf("ButtonIconStyle") };
			uploadPhotoButton.SetBinding(ImageButton.CommandProperty, "UploadPhotoCommand");
			var takePhotoButton = new ImageButton { Source = "camera.png", Style = StyleOf("ButtonIconStyle") };
			takePhotoButton.SetBinding(ImageButton.CommandProperty, "TakePhotoCommand");
			var photoButtonStack = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center };
			photoButtonStack.Children.Add(uploadPhotoButton);
			photoButtonStack.Children.Add(takePhotoButton);
			var photoButtonFrame = new Frame { Style = StyleOf("ItemFrameStyle"), Content = photoButtonStack };
			Grid.SetRow(photoButtonFrame, 0);

			RightSwipeTemplate = new DataTemplate(new ImageSwipeTemplateLoader { root = this }.LoadDataTemplate);
			ImageListView1 = new SfListView {
				AutoFitMode = AutoFitMode.Height,
				AllowSwiping = true,
				ItemTemplate = new DataTemplate(new ImageItemTemplateLoader { root = this }.LoadDataTemplate),
				RightSwipeTemplate = RightSwipeTemplate
			};
			ImageListView1.SetBinding(SfListView.ItemsSourceProperty, "Cell.Images");
			var imageListFrame = new Frame { Style = StyleOf("ItemFrameStyle"), Content = ImageListView1 };
			Grid.SetRow(imageListFrame, 1);

			var photosGrid = new Grid { Style = StyleOf("PageStyle") };
			photosGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			photosGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			photosGrid.Children.Add(photoButtonFrame);
			photosGrid.Children.Add(imageListFrame);
			tabView.Items.Add(new SfTabItem { Title = "Photos", TitleFontSize = largeFontSize, Content = photosGrid });

			// PDF tab
			var uploadPdfButton = new ImageButton { Source = "uploadimg.png", Style = StyleOf("ButtonIconStyle") };
			uploadPdfButton.SetBinding(ImageButton.CommandProperty, "UploadPdfCommand");
			var pdfButtonStack = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center };
			pdfButtonStack.Children.Add(uploadPdfButton);
			var pdfButtonFrame = new Frame { Style = StyleOf("ItemFrameStyle"), Content = pdfButtonStack };
			Grid.SetRow(pdfButtonFrame, 0);

			PdfRightSwipeTemplate = new DataTemplate(new PdfSwipeTemplateLoader { root = this }.LoadDataTemplate);
			PdfListView1 = new SfListView {
				AutoFitMode = AutoFitMode.Height,
				AllowSwiping = true,
				ItemTemplate = new DataTemplate(new PdfItemTemplateLoader { root = this }.LoadDataTemplate),
				RightSwipeTemplate = PdfRightSwipeTemplate
			};
			PdfListView1.SetBinding(SfListView.ItemsSourceProperty, "Cell.Images");
			var pdfListFrame = new Frame { Style = StyleOf("ItemFrameStyle"), Content = PdfListView1 };
			Grid.SetRow(pdfListFrame, 1);

			var pdfGrid = new Grid { Style = StyleOf("PageStyle") };
			pdfGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			pdfGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			pdfGrid.Children.Add(pdfButtonFrame);
			pdfGrid.Children.Add(pdfListFrame);
			tabView.Items.Add(new SfTabItem { Title = "PDF Files", TitleFontSize = largeFontSize, Content = pdfGrid });

			// Failed reasons tab
			FailedReasonListView = new ListView { Style = StyleOf("ListViewStyle"), SelectionMode = ListViewSelectionMode.None };
			FailedReasonListView.SetBinding(ListView.ItemsSourceProperty, "FailedReasonList", BindingMode.TwoWay);
			FailedReasonListView.ItemTemplate = new DataTemplate(new FailedReasonTemplateLoader { root = this }.LoadDataTemplate);
			var failedReasonFrame = new Frame { Style = StyleOf("ItemFrameStyle"), Content = FailedReasonListView };
			tabView.Items.Add(new SfTabItem { Title = "Failed Reasons", TitleFontSize = largeFontSize, Content = failedReasonFrame });

			var tabFrame = new Frame { Style = StyleOf("ItemFrameStyle"), Content = tabView };
			Grid.SetRow(tabFrame, 2);
			mainGrid.Children.Add(tabFrame);

			Content = mainGrid;
		}
	}
}
