// Stand-in for Syncfusion.SfPdfViewer.XForms (SfPdfViewer, Toolbar): shows a PDF stream's pages (read with PdfSharpCore) and hands the document back on save.
using System;
using System.IO;
using PdfSharpCore.Pdf.IO;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    public enum AnnotationMode
    {
        None,
        FreeText
    }

    /// <summary>The viewer's toolbar settings (the app keeps one as a XAML resource).</summary>
    public class Toolbar : BindableObject
    {
        public static readonly BindableProperty EnabledProperty = BindableProperty.Create(nameof(Enabled), typeof(bool), typeof(Toolbar), true);

        public bool Enabled { get => (bool)GetValue(EnabledProperty); set => SetValue(EnabledProperty, value); }
    }

    public class TouchInteractionEventArgs : EventArgs
    {
        public TouchInteractionEventArgs(int pageNumber, Point position)
        {
            PageNumber = pageNumber;
            Position = position;
        }

        public int PageNumber { get; }

        public Point Position { get; }
    }

    public class DocumentSaveInitiatedEventArgs : EventArgs
    {
        public Stream SaveStream { get; internal set; }
    }

    public class SfPdfViewer : View
    {
        public static readonly BindableProperty InputFileStreamProperty = BindableProperty.Create(nameof(InputFileStream), typeof(Stream), typeof(SfPdfViewer), null,
            propertyChanged: (b, o, n) => ((SfPdfViewer)b).LoadDocument((Stream)n));

        private byte[] _document;
        private int _pageNumber;

        public event EventHandler<TouchInteractionEventArgs> Tapped;

        public Stream InputFileStream { get => (Stream)GetValue(InputFileStreamProperty); set => SetValue(InputFileStreamProperty, value); }

        public int PageCount { get; private set; }

        /// <summary>The page on screen (1-based); numbers outside the document are ignored.</summary>
        public int PageNumber
        {
            get => _pageNumber;
            set
            {
                if (value >= 1 && value <= PageCount && value != _pageNumber)
                {
                    _pageNumber = value;
                    OnPropertyChanged();
                }
            }
        }

        public AnnotationMode AnnotationMode { get; set; }

        public void LoadDocument(Stream stream)
        {
            _document = null;
            PageCount = 0;
            _pageNumber = 0;
            if (stream != null)
            {
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }
                var copy = new MemoryStream();
                stream.CopyTo(copy);
                _document = copy.ToArray();
                using (var document = PdfReader.Open(new MemoryStream(_document), PdfDocumentOpenMode.ReadOnly))
                {
                    PageCount = document.PageCount;
                }
                _pageNumber = PageCount > 0 ? 1 : 0;
            }
            OnPropertyChanged(nameof(PageCount));
            OnPropertyChanged(nameof(PageNumber));
        }

        /// <summary>The shown document as a new stream (null when nothing is loaded).</summary>
        public Stream SaveDocument()
        {
            return _document == null ? null : new MemoryStream(_document);
        }

        /// <summary>For the host: the user tapped <paramref name="position"/> on page <paramref name="pageNumber"/>.</summary>
        public void SendTapped(int pageNumber, Point position)
        {
            Tapped?.Invoke(this, new TouchInteractionEventArgs(pageNumber, position));
        }
    }
}
