// Stand-in for the Syncfusion namespaces the app imports but takes nothing from (several are assembly names, not namespaces).
namespace Syncfusion.SfListView.XForms { internal static class NamespaceAnchor { } }
namespace Syncfusion.SfComboBox.XForms { internal static class NamespaceAnchor { } }
namespace Syncfusion.SfPopupLayout.XForms { internal static class NamespaceAnchor { } }
namespace Syncfusion.SfProgressBar.XForms { internal static class NamespaceAnchor { } }
namespace Syncfusion.SfAutoComplete.XForms { internal static class NamespaceAnchor { } }
namespace Syncfusion.Buttons.XForms { internal static class NamespaceAnchor { } }
namespace Syncfusion.ImageEditor.XForms { internal static class NamespaceAnchor { } }
namespace Syncfusion.XForms.ListView { internal static class NamespaceAnchor { } }
namespace Syncfusion.XForms.TextInputLayout { internal static class NamespaceAnchor { } }
namespace Syncfusion.ListView.XForms.Helper { internal static class NamespaceAnchor { } }
namespace Syncfusion.ListView.XForms.Helpers { internal static class NamespaceAnchor { } }
namespace Syncfusion.ListView.XForms.Control { internal static class NamespaceAnchor { } }
namespace Syncfusion.ListView.XForms.Android { internal static class NamespaceAnchor { } }
namespace Syncfusion.DataSource.Extensions { internal static class NamespaceAnchor { } }
namespace Syncfusion.Data.Extensions { internal static class NamespaceAnchor { } }
namespace Syncfusion.Windows.Tools { internal static class NamespaceAnchor { } }
namespace Com.Syncfusion.Pdf { internal static class NamespaceAnchor { } }
namespace Com.Syncfusion.Pdf.Grid { internal static class NamespaceAnchor { } }
namespace Com.Syncfusion.Pdf.Tables { internal static class NamespaceAnchor { } }
namespace Com.Syncfusion.Pdf.Graphics.Fonts { internal static class NamespaceAnchor { } }

// `using TimePicker = Syncfusion.XForms.Pickers.TimePicker;` is never used; an alias may name a namespace.
namespace Syncfusion.XForms.Pickers.TimePicker { internal static class NamespaceAnchor { } }

// Named by `using static` directives only.
namespace Com.Syncfusion.Pdf.Graphics
{
    public static class PdfBrushes { }

    public static class PdfPens { }

    public static class PdfFonts { }
}
