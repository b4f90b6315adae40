using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Questionnaire.Core.ViewModels;
using Plugin.Permissions;
using Plugin.Media;
using Plugin.Media.Abstractions;


using ExifLib;
using Questionnaire.Core.Interfaces;
using Questionnaire.Core.Models;
using Questionnaire.Core.Common;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.Common.Settings;
using Syncfusion.SfPdfViewer.XForms;
using Syncfusion.Pdf;
using Questionnaire.Core.Common.Fonts;

namespace Questionnaire.Core.Pages
{
    public partial class SubmitPage : BasePage<SubmitViewModel>
    {
        List<Questionnaire.Core.Models.Unit> units;
        public SubmitPage()
        {
            InitializeComponent();

#if __ANDROID__ 
            if (ViewModel.Question.Sync)
            {
                MainListView.ItemSize = 500;
                SyncData.IsVisible = false;
            }
#endif
            
#if __IOS__ 
            if (ViewModel.Question.Sync)
            {
                MainListView.ItemSize = 120;
                SyncData.IsVisible = false;
            }
#endif
            InitView();

        }
    }
}
