/*
 * Routes taps on the page's submit and close buttons to the submit and cancel commands of a
 * SubmitViewModel that the page creates itself. Each command receives the page as its parameter.
 */
using System;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubmitPage : BasePage<SubmitViewModel>
    {
        SubmitViewModel viewModel = new SubmitViewModel();


        public SubmitPage()
        {
            // This must run before the gestures are attached, because it fills btnSubmit and
            // btnClose from the XAML.
            InitializeComponent();

            var sumbitGesture = new TapGestureRecognizer();
            sumbitGesture.Tapped += (sender, e) => {
                this.viewModel.submitFromSummaryCommand.Execute(this);
            };

            var cancelGesture = new TapGestureRecognizer();
            cancelGesture.Tapped += (sender, e) => {
                this.viewModel.cancelCommand.Execute(this);
            };

            btnSubmit.GestureRecognizers.Add(sumbitGesture);
            btnClose.GestureRecognizers.Add(cancelGesture);

        }
        
    }
}
