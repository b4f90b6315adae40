// Stand-in for the Syncfusion namespaces the app imports but takes nothing from (several are assembly names, not namespaces).
namespace Syncfusion.SfComboBox.XForms { internal static class NamespaceAnchor { } }
namespace Syncfusion.SfPopupLayout.XForms { internal static class NamespaceAnchor { } }
namespace Syncfusion.Buttons.XForms { internal static class NamespaceAnchor { } }
namespace Syncfusion.XForms.Buttons { internal static class NamespaceAnchor { } }
namespace Syncfusion.SfProgressBar.XForms { internal static class NamespaceAnchor { } }
namespace Syncfusion.SfAutoComplete.XForms { internal static class NamespaceAnchor { } }

// Named by `using static` directives only.
namespace Com.Syncfusion.Pdf.Graphics
{
    public static class PdfBrushes { }
}
namespace Syncfusion.ListView.XForms.Control { internal static class NamespaceAnchor { } }
