/*
 * Hosts a SkiaSharp canvas whose drawing, touch handling and saving are delegated to its view
 * model. On first appearance the model is initialized on a background thread with the canvas and
 * dialog text. Lifecycle flags then track navigation and disappearance: leaving saves unless
 * navigating onward or taking a photo, and a parent change may dispose the model and clear the
 * content.
 */
using System;
using Syncfusion.XForms.PopupLayout;
using Questionnaire.Core.TouchTracking;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Questionnaire.Core.ViewModels;
using System.Threading.Tasks;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CanvasViewPage : BasePage<CanvasViewViewModel>
    {
        public CanvasViewPage()
        {
            InitializeComponent();
        }

        public CanvasViewPage(CanvasViewViewModel model)
            : base(model)
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (!ViewModel.IsInitialized)
            {
                await Task.Run(()=>ViewModel?.Init(CanvasView, DlgText));
            }

            // Set after the awaited Init so later appearances skip initialization; the other flags
            // are reset because the page is visible again.
            ViewModel.IsInitialized = true;
            ViewModel.IsNavigationTo = false;
            ViewModel.IsDisappearing = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel.IsDisappearing = true;

            if (!ViewModel.IsNavigationTo && !ViewModel.TakingPhoto)
            {
                ViewModel.Save();
            }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Disposes when the parent changes on a live, visible page that is not navigating
            // onward.
            if (ViewModel.IsInitialized && !ViewModel.IsNavigationTo && !ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                Content = null;
            }
            // Also disposes when navigating onward has ended in the page disappearing.
            if (ViewModel.IsNavigationTo && ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                Content = null;
            }
        }

        void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            ViewModel.OnTouchEffectAction(CanvasView, args);
        }

        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            ViewModel.OnCanvasViewPaintSurface(args);
        }
    }
}
