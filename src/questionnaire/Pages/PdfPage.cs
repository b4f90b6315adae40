using System.ComponentModel;
using Questionnaire.Core.Models;
using Questionnaire.Core.ViewModels;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    // The PDF page (missing from the project, plainest form): the PDF in the viewer with the view model's tools as
    // buttons (pan, text, draw, a photo into the rectangle of two taps, upload a PDF, insert a page, delete the chosen
    // page or layer) and the layers of the page on screen to choose from; the viewer's Save stores the PDF and leaves,
    // back leaves without saving.
    public class PdfPage : BasePage<PdfViewModel>
    {
        readonly SfPdfViewer _viewer;
        int _pageNumber;

        public PdfPage(PdfViewModel model)
            : base(model)
        {
            Title = "PDF";
            _viewer = new SfPdfViewer { StyleId = "PdfViewer" };
            _viewer.SetBinding(SfPdfViewer.InputFileStreamProperty, "PdfDocumentStream");
            _viewer.Tapped += async (sender, e) => await ViewModel.ManageTap(e);
            _viewer.PropertyChanged += OnViewerPropertyChanged;
            _viewer.DocumentSaveInitiated += (sender, e) =>
            {
                ViewModel.CanExit = true;
                ViewModel.SaveAndExit(e);
            };
            model.TriggerFreeText += (sender, e) => _viewer.AnnotationMode =
                model.Action == ACTION_TYPE.TEXT ? AnnotationMode.FreeText : model.Action == ACTION_TYPE.DRAW ? AnnotationMode.Ink : AnnotationMode.None;

            var pageLabel = new Label();
            pageLabel.SetBinding(Label.TextProperty, new Binding(nameof(SfPdfViewer.PageNumber), source: _viewer, stringFormat: "Page {0}"));
            var layers = new ListView { StyleId = "Layers" };
            layers.SetBinding(ListView.ItemsSourceProperty, nameof(PdfViewModel.PdfLayers));
            layers.ItemTapped += (sender, e) => ViewModel.SelectedPdfLayer = (string)e.Item;
            var delete = Tool("Delete", nameof(PdfViewModel.DeletePageCommand));
            delete.SetBinding(IsEnabledProperty, nameof(PdfViewModel.CanDelete));

            Content = new StackLayout
            {
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            Tool("Pan", nameof(PdfViewModel.SelectPanCommand)), Tool("Text", nameof(PdfViewModel.SelectTextCommand)),
                            Tool("Draw", nameof(PdfViewModel.SelectDrawCommand)), Tool("Upload Photo", nameof(PdfViewModel.SelectUploadPhotoCommand)),
                            Tool("Take Photo", nameof(PdfViewModel.SelectTakePhotoCommand))
                        }
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { Tool("Upload PDF", nameof(PdfViewModel.UploadPdfCommand)), Tool("Insert Page", nameof(PdfViewModel.InsertPageCommand)), delete }
                    },
                    pageLabel,
                    layers,
                    _viewer
                }
            };
        }

        static Button Tool(string text, string command)
        {
            var button = new Button { Text = text };
            button.SetBinding(Button.CommandProperty, command);
            return button;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!ViewModel.IsInitialized)
            {
                ViewModel.Init(_viewer);
                ViewModel.PageChanged(0, _viewer.PageNumber);
            }

            ViewModel.IsInitialized = true;
            ViewModel.IsNavigationTo = false;
        }

        // The viewer reports a new page once it has shown it: after the work already queued on the main thread.
        void OnViewerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SfPdfViewer.PageNumber))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_viewer.PageNumber != _pageNumber && _viewer.PageNumber > 0)
                    {
                        ViewModel.PageChanged(_pageNumber, _viewer.PageNumber);
                        _pageNumber = _viewer.PageNumber;
                    }
                });
            }
        }
    }
}
