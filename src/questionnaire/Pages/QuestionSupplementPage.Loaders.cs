/*
 * Each nested loader keeps the page in root and, when asked, returns content from one of the
 * page's template builders. Three loaders call CreateContent() on the DataTemplate their builder
 * returns, and three return what the builder gives directly. root must be set before
 * LoadDataTemplate is called, because every loader uses it.
 */
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    // The x:Name fields and template loaders InitializeComponent names, joined to the page's template builders.
    public partial class QuestionSupplementPage
    {
        SfListView ImageListView1;
        SfListView PdfListView1;
        ListView FailedReasonListView;
        DataTemplate RightSwipeTemplate;
        DataTemplate PdfRightSwipeTemplate;

        /// <summary>
        /// LoadDataTemplate returns object, so a loader may hand back either built template content
        /// or a cell.
        /// </summary>
        abstract class TemplateLoader
        {
            public QuestionSupplementPage root;
            public abstract object LoadDataTemplate();
        }

        sealed class CommentItemTemplateLoader : TemplateLoader
        {
            public override object LoadDataTemplate() => root.CreatePredefinedCommentCell();
        }

        sealed class ImageItemTemplateLoader : TemplateLoader
        {
            public override object LoadDataTemplate() => root.CreateImageItemTemplate().CreateContent();
        }

        sealed class ImageSwipeTemplateLoader : TemplateLoader
        {
            public override object LoadDataTemplate() => root.CreatePhotoSwipeTemplate();
        }

        sealed class PdfItemTemplateLoader : TemplateLoader
        {
            public override object LoadDataTemplate() => root.LoadPdfItemTemplate().CreateContent();
        }

        sealed class PdfSwipeTemplateLoader : TemplateLoader
        {
            /// <summary>
            /// This calls the page's own LoadDataTemplate method, not this loader's override, and
            /// then creates content from the template it returns.
            /// </summary>
            public override object LoadDataTemplate() => root.LoadDataTemplate().CreateContent();
        }

        sealed class FailedReasonTemplateLoader : TemplateLoader
        {
            public override object LoadDataTemplate() => root.CreateFailedReasonCell();
        }
    }
}
