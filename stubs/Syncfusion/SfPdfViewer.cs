// Stand-in for Syncfusion.SfPdfViewer.XForms (SfPdfViewer, Toolbar): shows a PDF stream's pages (read with PdfSharpCore) and hands the document back on save;
// its annotations (a free text typed into the box a tap opens, ink strokes drawn by the host) are written into the pages with PdfSharpCore;
// its toolbar is one button, Save, which raises DocumentSaveInitiated.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf.IO;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Syncfusion.SfPdfViewer.XForms
{
    public enum AnnotationMode
    {
        None,
        FreeText,
        Ink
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
            propertyChanged: (b, o, n) => ((SfPdfViewer)b).OnInputFileStreamChanged((Stream)n));

        private readonly List<Action<XGraphics, int>> _annotations = new List<Action<XGraphics, int>>();
        private readonly Button _save = new Button { Text = "Save" };
        private Entry _freeText;
        private byte[] _document;
        private int _pageNumber;

        public SfPdfViewer()
        {
            _save.Clicked += (s, e) => DocumentSaveInitiated?.Invoke(this, new DocumentSaveInitiatedEventArgs { SaveStream = SaveDocument() });
            OnChildAdded(_save);
        }

        public event EventHandler<TouchInteractionEventArgs> Tapped;

        public event EventHandler<DocumentSaveInitiatedEventArgs> DocumentSaveInitiated;

        public override IReadOnlyList<Element> LogicalChildren => _freeText == null ? new Element[] { _save } : new Element[] { _save, _freeText };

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

        // A document handed over from a worker thread is shown later, on the main thread, as the device's viewer does.
        private void OnInputFileStreamChanged(Stream stream)
        {
            if (HostLoop.IsOnLoopThread)
            {
                LoadDocument(stream);
            }
            else
            {
                HostLoop.Post(() => LoadDocument(stream));
            }
        }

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

        /// <summary>The shown document with its annotations as a new stream (null when nothing is loaded).</summary>
        public Stream SaveDocument()
        {
            if (_document != null && _annotations.Count > 0)
            {
                using (var document = PdfReader.Open(new MemoryStream(_document), PdfDocumentOpenMode.Modify))
                {
                    for (int i = 0; i < document.PageCount; i++)
                    {
                        using (var graphics = XGraphics.FromPdfPage(document.Pages[i], XGraphicsPdfPageOptions.Append))
                        {
                            _annotations.ForEach(draw => draw(graphics, i + 1));
                        }
                    }
                    var saved = new MemoryStream();
                    document.Save(saved, false);
                    _document = saved.ToArray();
                }
                _annotations.Clear();
            }
            return _document == null ? null : new MemoryStream(_document);
        }

        /// <summary>
        /// For the host: the user tapped <paramref name="position"/> on page <paramref name="pageNumber"/>; in FreeText
        /// mode a text box opens there, and what is typed into it becomes a text on the page.
        /// </summary>
        public void SendTapped(int pageNumber, Point position)
        {
            if (AnnotationMode == AnnotationMode.FreeText)
            {
                if (_freeText != null)
                {
                    OnChildRemoved(_freeText);
                }
                _freeText = new Entry { Placeholder = "FreeText" };
                _freeText.Unfocused += (s, e) =>
                {
                    var text = ((Entry)s).Text;
                    if (!string.IsNullOrEmpty(text))
                    {
                        _annotations.Add((g, page) => { if (page == pageNumber) g.DrawString(text, new XFont("Helvetica", 14), XBrushes.Black, position.X, position.Y, XStringFormats.TopLeft); });
                    }
                    OnChildRemoved((Entry)s);
                    _freeText = null;
                };
                OnChildAdded(_freeText);
            }
            Tapped?.Invoke(this, new TouchInteractionEventArgs(pageNumber, position));
        }

        /// <summary>For the host: in Ink mode a finger drew through <paramref name="points"/> on the page on screen.</summary>
        public bool SendInk(IList<Point> points)
        {
            if (AnnotationMode != AnnotationMode.Ink || points.Count < 2)
            {
                return false;
            }
            var pageNumber = PageNumber;
            var line = points.Select(p => new XPoint(p.X, p.Y)).ToArray();
            _annotations.Add((g, page) => { if (page == pageNumber) g.DrawLines(new XPen(XColors.Blue, 2), line); });
            return true;
        }
    }
}
