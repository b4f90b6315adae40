// Stand-in for namespaces the built app imports but takes nothing from (Xamarin.CommunityToolkit, Acr's Impl, SignaturePad,
// MetaMedia (invented spellings), and names that no file declares).
// A namespace reaches another assembly only through a type in it, hence one internal anchor class in each.
// Left out on purpose (declaring them would hide a type of the same name from the code inside the parent namespace):
// Database, Service, Questionnaire.Android.*, Questionnaire.Core.Constants, Questionnaire.Core.Database.*, Questionnaire.Core.Helpers.*,
// Questionnaire.Core.Models.Database, Questionnaire.Core.Models.Questionnaire, Questionnaire.Core.ViewModels.Questionnaire.
namespace SignaturePad.Forms { internal static class NamespaceAnchor { } }
namespace Xamarin.CommunityToolkit.Extensions { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Controls { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Models.DB { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Utils { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Utility { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Resources { internal static class NamespaceAnchor { } }
namespace Xamarin.CommunityToolkit.ObjectModel { internal static class NamespaceAnchor { } }
namespace Acr.UserDialogs.Impl { internal static class NamespaceAnchor { } }
namespace Util { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Interfaces { internal static class NamespaceAnchor { } }
namespace MetaMediaPlugin { internal static class NamespaceAnchor { } }
namespace MetaMediaPlugin.Controls { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Data { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Merlin { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Sql { internal static class NamespaceAnchor { } }
namespace Questionnaire.Controls { internal static class NamespaceAnchor { } }
namespace Utilities { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Parameters { internal static class NamespaceAnchor { } }
namespace Questionnaire.Resx { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Controllers { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.CustomRenderer { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.CustomViews { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Models.Payload { internal static class NamespaceAnchor { } }
namespace Xamarin.Forms.Shapes { internal static class NamespaceAnchor { } }
namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific { internal static class NamespaceAnchor { } }
namespace Xamarin.CommunityToolkit.Behaviors { internal static class NamespaceAnchor { } }
namespace Android.Media { internal static class NamespaceAnchor { } }
namespace Xamarin.CommunityToolkit.UI.Views { internal static class NamespaceAnchor { } }
namespace Syncfusion.XForms.ListView { internal static class NamespaceAnchor { } }
namespace Syncfusion.XForms.TextInputLayout { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Bindings { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Fragments { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Inspections { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Utilities { internal static class NamespaceAnchor { } }
namespace Android.Views { internal static class NamespaceAnchor { } }
namespace Android.Views.InputMethods { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Models.Question { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Models.Question.Stratification { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Utilities.MediaAudio { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Utilities.Video { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Models.Location { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Models.MultimediaQuestion { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Models.PhotoSet { internal static class NamespaceAnchor { } }
namespace Questionnaire.Core.Repository { internal static class NamespaceAnchor { } }
namespace Xamarin.Forms.StyleSheets { internal static class NamespaceAnchor { } }
