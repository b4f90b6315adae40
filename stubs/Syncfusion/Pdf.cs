// Stand-in for Syncfusion.Pdf (PdfDocument, PdfLoadedDocument, pages, graphics, bitmaps, optional-content layers): hands on to PdfSharpCore.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf.IO;
using SharpArray = PdfSharpCore.Pdf.PdfArray;
using SharpDictionary = PdfSharpCore.Pdf.PdfDictionary;
using SharpDocument = PdfSharpCore.Pdf.PdfDocument;
using SharpName = PdfSharpCore.Pdf.PdfName;
using SharpPage = PdfSharpCore.Pdf.PdfPage;
using SharpReference = PdfSharpCore.Pdf.Advanced.PdfReference;
using SharpString = PdfSharpCore.Pdf.PdfString;

namespace Syncfusion.Drawing
{
    public struct PointF
    {
        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }

        public float Y { get; set; }
    }
}

namespace Syncfusion.Pdf
{
    using Syncfusion.Pdf.Graphics;

    /// <summary>Shared part of a new and a loaded document: the PdfSharpCore document and its open page graphics.</summary>
    public abstract class PdfDocumentBase : IDisposable
    {
        internal SharpDocument Document;
        internal readonly List<PdfPageBase> Wrappers = new List<PdfPageBase>();

        internal PdfPageBase Wrap(SharpPage page, Func<SharpPage, PdfPageBase> create)
        {
            var found = Wrappers.Find(w => w.Page == page);
            if (found == null)
            {
                found = create(page);
                Wrappers.Add(found);
            }
            return found;
        }

        public void Save(Stream stream)
        {
            foreach (var page in Wrappers)
            {
                page.CloseGraphics();
            }
            Document.Save(stream, false);
        }

        public void Close(bool completely)
        {
            foreach (var page in Wrappers)
            {
                page.CloseGraphics();
            }
            if (completely)
            {
                Document.Dispose();
            }
        }

        public void Dispose()
        {
            Close(true);
        }
    }

    public class PdfDocument : PdfDocumentBase
    {
        public PdfDocument()
        {
            Document = new SharpDocument();
            Pages = new PdfDocumentPageCollection(this);
        }

        public PdfDocumentPageCollection Pages { get; }
    }

    public class PdfDocumentPageCollection
    {
        private readonly PdfDocument _owner;

        internal PdfDocumentPageCollection(PdfDocument owner)
        {
            _owner = owner;
        }

        public int Count => _owner.Document.PageCount;

        public PdfPage Add()
        {
            return (PdfPage)_owner.Wrap(_owner.Document.Pages.Add(), p => new PdfPage(_owner, p));
        }
    }

    /// <summary>A page of either document kind: its graphics and its optional-content layers.</summary>
    public abstract class PdfPageBase
    {
        internal readonly PdfDocumentBase Owner;
        internal readonly SharpPage Page;
        internal PdfGraphics OpenGraphics;
        private PdfGraphics _graphics;
        private PdfPageLayerCollection _layers;

        internal PdfPageBase(PdfDocumentBase owner, SharpPage page)
        {
            Owner = owner;
            Page = page;
        }

        /// <summary>
        /// Drawing starts at the page's top-left corner with no margin, unlike a new Syncfusion
        /// PdfDocument page, whose graphics are offset by the document's page margins (40 points by
        /// default).
        /// </summary>
        public PdfGraphics Graphics => _graphics ?? (_graphics = new PdfGraphics(this, null));

        public PdfPageLayerCollection Layers => _layers ?? (_layers = new PdfPageLayerCollection(this));

        internal void CloseGraphics()
        {
            OpenGraphics?.Close();
        }
    }

    public class PdfPage : PdfPageBase
    {
        internal PdfPage(PdfDocumentBase owner, SharpPage page) : base(owner, page)
        {
        }
    }

    public class PdfLayer
    {
        internal PdfLayer(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class PdfPageLayer : PdfLayer
    {
        internal PdfPageLayer(PdfPageBase page, string name, string key) : base(name)
        {
            Graphics = new PdfGraphics(page, key);
        }

        public PdfGraphics Graphics { get; }
    }

    /// <summary>
    /// A page's layers are optional content groups (/OCG) named in the page's /Resources /Properties; each layer's
    /// drawing is its own content stream wrapped in "/OC /key BDC ... EMC".
    /// </summary>
    public class PdfPageLayerCollection
    {
        private readonly PdfPageBase _page;

        internal PdfPageLayerCollection(PdfPageBase page)
        {
            _page = page;
        }

        public int Count => Entries().Count;

        public PdfLayer this[int index] => new PdfLayer(Entries()[index].Value);

        public PdfPageLayer Add(string name)
        {
            var doc = _page.Owner.Document;
            var ocg = new SharpDictionary(doc);
            ocg.Elements["/Type"] = new SharpName("/OCG");
            ocg.Elements["/Name"] = new SharpString(name);
            doc.Internals.AddObject(ocg);
            string key = "/OC" + PdfSharpCore.Pdf.Advanced.PdfInternals.GetObjectNumber(ocg);
            Properties(true).Elements.SetReference(key, ocg);

            var ocProperties = doc.Internals.Catalog.Elements.GetDictionary("/OCProperties");
            if (ocProperties == null)
            {
                ocProperties = new SharpDictionary(doc);
                ocProperties.Elements["/OCGs"] = new SharpArray(doc);
                var defaults = new SharpDictionary(doc);
                defaults.Elements["/Order"] = new SharpArray(doc);
                ocProperties.Elements["/D"] = defaults;
                doc.Internals.Catalog.Elements["/OCProperties"] = ocProperties;
            }
            ocProperties.Elements.GetArray("/OCGs").Elements.Add(ocg.Reference);
            ocProperties.Elements.GetDictionary("/D")?.Elements.GetArray("/Order")?.Elements.Add(ocg.Reference);

            return new PdfPageLayer(_page, name, key);
        }

        public void Remove(string name)
        {
            var doc = _page.Owner.Document;
            foreach (var entry in Entries())
            {
                if (entry.Value != name)
                {
                    continue;
                }
                var reference = Properties(false).Elements.GetReference(entry.Key);
                Properties(false).Elements.Remove(entry.Key);
                byte[] marker = Encoding.ASCII.GetBytes("/OC " + entry.Key + " BDC");
                var contents = _page.Page.Contents.Elements;
                for (int i = contents.Count - 1; i >= 0; i--)
                {
                    var content = contents.GetDictionary(i);
                    var bytes = content?.Stream?.UnfilteredValue;
                    if (bytes != null && StartsWith(bytes, marker))
                    {
                        contents.RemoveAt(i);
                    }
                }
                var ocProperties = doc.Internals.Catalog.Elements.GetDictionary("/OCProperties");
                if (ocProperties != null && reference != null)
                {
                    RemoveReference(ocProperties.Elements.GetArray("/OCGs"), reference);
                    RemoveReference(ocProperties.Elements.GetDictionary("/D")?.Elements.GetArray("/Order"), reference);
                }
            }
        }

        private static void RemoveReference(SharpArray array, SharpReference reference)
        {
            if (array == null)
            {
                return;
            }
            for (int i = array.Elements.Count - 1; i >= 0; i--)
            {
                if (array.Elements[i] is SharpReference r && r.ObjectID == reference.ObjectID)
                {
                    array.Elements.RemoveAt(i);
                }
            }
        }

        private static bool StartsWith(byte[] bytes, byte[] marker)
        {
            if (bytes.Length < marker.Length)
            {
                return false;
            }
            for (int i = 0; i < marker.Length; i++)
            {
                if (bytes[i] != marker[i])
                {
                    return false;
                }
            }
            return true;
        }

        private SharpDictionary Properties(bool create)
        {
            var resources = _page.Page.Resources;
            var properties = resources.Elements.GetDictionary("/Properties");
            if (properties == null && create)
            {
                properties = new SharpDictionary(_page.Owner.Document);
                resources.Elements["/Properties"] = properties;
            }
            return properties;
        }

        /// <summary>(resource key, layer name) of each optional content group the page names, in order.</summary>
        private List<KeyValuePair<string, string>> Entries()
        {
            var result = new List<KeyValuePair<string, string>>();
            var properties = Properties(false);
            if (properties == null)
            {
                return result;
            }
            foreach (var key in properties.Elements.Keys)
            {
                var ocg = properties.Elements.GetDictionary(key);
                if (ocg != null && ocg.Elements.GetName("/Type") == "/OCG")
                {
                    result.Add(new KeyValuePair<string, string>(key, ocg.Elements.GetString("/Name")));
                }
            }
            return result;
        }
    }
}

namespace Syncfusion.Pdf.Graphics
{
    using Syncfusion.Drawing;

    public class PdfGraphics
    {
        private readonly PdfPageBase _page;
        private readonly string _layerKey;
        private XGraphics _graphics;
        private SharpReference _content;

        internal PdfGraphics(PdfPageBase page, string layerKey)
        {
            _page = page;
            _layerKey = layerKey;
        }

        public void DrawImage(PdfImage image, float x, float y)
        {
            Open().DrawImage(image.Image, x, y);
        }

        public void DrawImage(PdfImage image, float x, float y, float width, float height)
        {
            Open().DrawImage(image.Image, x, y, width, height);
        }

        public void DrawString(string s, PdfFont font, PdfBrush brush, PointF point)
        {
            if (string.IsNullOrEmpty(s))
            {
                return;
            }
            Open().DrawString(s, font.Font, brush.Brush, point.X, point.Y, XStringFormats.TopLeft);
        }

        /// <summary>Only one PdfSharpCore graphics may be open on a page: opening this one closes the other.</summary>
        private XGraphics Open()
        {
            if (_graphics != null)
            {
                return _graphics;
            }
            _page.CloseGraphics();
            _graphics = XGraphics.FromPdfPage(_page.Page, XGraphicsPdfPageOptions.Append);
            var contents = _page.Page.Contents.Elements;
            _content = contents.GetReference(contents.Count - 1);
            _page.OpenGraphics = this;
            return _graphics;
        }

        internal void Close()
        {
            if (_graphics == null)
            {
                return;
            }
            _graphics.Dispose();
            _graphics = null;
            _page.OpenGraphics = null;
            if (_layerKey == null)
            {
                return;
            }
            var contents = _page.Page.Contents;
            byte[] body = ((SharpDictionary)_content.Value).Stream.Value;
            contents.Elements.Remove(_content);
            var wrapped = new List<byte>(Encoding.ASCII.GetBytes("/OC " + _layerKey + " BDC\n"));
            wrapped.AddRange(body);
            wrapped.AddRange(Encoding.ASCII.GetBytes("\nEMC\n"));
            contents.AppendContent().CreateStream(wrapped.ToArray());
        }
    }

    public abstract class PdfImage
    {
        internal XImage Image;

        public static PdfImage FromStream(Stream stream)
        {
            return new PdfBitmap(stream);
        }
    }

    public class PdfBitmap : PdfImage
    {
        public PdfBitmap(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            byte[] bytes = copy.ToArray();
            Image = XImage.FromStream(() => new MemoryStream(bytes));
        }
    }

    public enum PdfFontFamily
    {
        Helvetica,
        Courier,
        TimesRoman
    }

    public abstract class PdfFont
    {
        private readonly string _family;
        private readonly float _size;
        private XFont _font;

        protected PdfFont(string family, float size)
        {
            _family = family;
            _size = size;
        }

        internal XFont Font => _font ?? (_font = new XFont(_family, _size));
    }

    public class PdfStandardFont : PdfFont
    {
        /// <summary>
        /// The enum name goes as-is to PdfSharpCore, which looks the family up through its font
        /// resolver and embeds that font, rather than using the built-in standard PDF font as
        /// Syncfusion does.
        /// </summary>
        public PdfStandardFont(PdfFontFamily family, float size) : base(family.ToString(), size)
        {
        }
    }

    public class PdfBrush
    {
        internal PdfBrush(XBrush brush)
        {
            Brush = brush;
        }

        internal XBrush Brush { get; }
    }

    public static class PdfBrushes
    {
        public static PdfBrush Black => new PdfBrush(XBrushes.Black);
    }
}

namespace Syncfusion.Pdf.Parsing
{
    public class PdfLoadedDocument : PdfDocumentBase
    {
        public PdfLoadedDocument(Stream stream)
        {
            var copy = new MemoryStream();
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            stream.CopyTo(copy);
            copy.Position = 0;
            Document = PdfReader.Open(copy, PdfDocumentOpenMode.Modify);
            Pages = new PdfLoadedPageCollection(this);
            Layers = new PdfDocumentLayerCollection(this);
        }

        public PdfLoadedPageCollection Pages { get; }

        public PdfDocumentLayerCollection Layers { get; }
    }

    public class PdfLoadedPage : PdfPageBase
    {
        internal PdfLoadedPage(PdfDocumentBase owner, SharpPage page) : base(owner, page)
        {
        }
    }

    public class PdfLoadedPageCollection
    {
        private readonly PdfLoadedDocument _owner;

        internal PdfLoadedPageCollection(PdfLoadedDocument owner)
        {
            _owner = owner;
        }

        public int Count => _owner.Document.PageCount;

        public PdfPageBase this[int index] => _owner.Wrap(_owner.Document.Pages[index], p => new PdfLoadedPage(_owner, p));

        public PdfPageBase Add()
        {
            return _owner.Wrap(_owner.Document.Pages.Add(), p => new PdfLoadedPage(_owner, p));
        }

        public void RemoveAt(int index)
        {
            var page = _owner.Document.Pages[index];
            _owner.Wrappers.RemoveAll(w => w.Page == page);
            _owner.Document.Pages.RemoveAt(index);
        }
    }

    /// <summary>The document's optional content groups (catalog /OCProperties /OCGs), in order.</summary>
    public class PdfDocumentLayerCollection
    {
        private readonly PdfLoadedDocument _owner;

        internal PdfDocumentLayerCollection(PdfLoadedDocument owner)
        {
            _owner = owner;
        }

        private SharpArray Groups => _owner.Document.Internals.Catalog.Elements.GetDictionary("/OCProperties")?.Elements.GetArray("/OCGs");

        public int Count => Groups?.Elements.Count ?? 0;

        public PdfLayer this[int index]
        {
            get
            {
                var groups = Groups;
                if (groups == null || index < 0 || index >= groups.Elements.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                return new PdfLayer(groups.Elements.GetDictionary(index).Elements.GetString("/Name"));
            }
        }
    }
}
