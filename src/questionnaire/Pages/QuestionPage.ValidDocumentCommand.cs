/*
 * Stores an AddValidDocumentViewModel passed to the question page as a command parameter, and
 * handles state changes by reading the page's parameter as an object array.
 */
using Newtonsoft.Json;
using Questionnaire.Core.ViewModels;
using Questionnaire.Core.Models;
using Questionnaire.Core.AnswerNodes;
using Questionnaire.Core.Constraints;
using System;
using Couchbase.Lite;
using Com.Syncfusion.Pdf.Graphics;
using Com.Syncfusion.Pdf;
using Com.Syncfusion.Pdf.Grid;
using Android.Graphics;
using static Com.Syncfusion.Pdf.Graphics.PdfBrushes;
using static Com.Syncfusion.Pdf.Graphics.PdfPens;
using static Com.Syncfusion.Pdf.Graphics.PdfFonts;
using Java.IO;
using Android.Content.PM;
using Android.Util;
using Android.OS;
using Com.Syncfusion.Pdf.Graphics.Fonts;
using Java.Util;
using Com.Syncfusion.Pdf.Tables;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {

        /// <summary>
        /// Stays null until InstantiateValidDocCmd receives a matching parameter.
        /// </summary>
        AddValidDocumentViewModel targetViewModel;
        void InstantiateValidDocCmd(object param)
        {
            if (param != null)
            {
                // Compares only the runtime type's simple name, so a subclass is not kept; null or
                // any other object leaves targetViewModel unchanged.
                if (param.GetType().Name.Equals(typeof(AddValidDocumentViewModel).Name))
                {
                    targetViewModel = (AddValidDocumentViewModel)param;
                }
            }
        }

        public void OnStateChanged(object sender, EventArgs e) {

            // The as cast yields null instead of throwing when parameter is not an object array.
            var param = parameter as object[];
            if (param != null)
            {
            }
        }
    }
}
