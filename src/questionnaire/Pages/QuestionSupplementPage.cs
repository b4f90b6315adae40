/*
 * Binds a supplement page to its view model: on appearing it initializes the view model with
 * navigation and two list views unless a photo is being taken, and on disappearing it saves the
 * question info. The flags IsInitialized, IsNavigationTo, IsDisappearing and TakingPhoto on the
 * view model are shared across OnAppearing, OnDisappearing and OnParentSet to decide whether to
 * save or to dispose. The camera button checks permission, then pushes a photo page whose callback
 * turns the captured bytes into the bound image source.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Questionnaire.Core.ViewModels;
using Questionnaire.Core.Controls;
using Xamarin.Forms;
using System.IO;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionSupplementPage : BasePage<QuestionSupplementViewModel>
    {
        ImageSource _imgSource;
        public ImageSource ImgSource
        {
            // The setter goes through SetValue, so bindings are notified only when the source
            // actually changes.
            set => SetValue(ref _imgSource, value);
            get => _imgSource;
        }

        public QuestionSupplementPage()
        {
            InitializeComponent();
        }
        public QuestionSupplementPage(QuestionSupplementViewModel model) : base(model)
        {
            InitializeComponent();              
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Marks the page as shown and clears the other two flags, so OnDisappearing and
            // OnParentSet read this visit's state.
            ViewModel.IsInitialized = true;
            ViewModel.IsNavigationTo = false;
            ViewModel.IsDisappearing = false;
            // While TakingPhoto is set, Init is skipped and the existing lists are kept.
            if (!ViewModel.TakingPhoto)
            {
                await Task.Run(() =>
                {
                    ViewModel?.Init(Navigation, ImageListView1, PdfListView1);
                });
            }
        }
        
        protected override void OnDisappearing()
        {
            ViewModel.IsDisappearing = true;
            // Question info is saved only when leaving without forward navigation and not for a
            // photo.
            if (!ViewModel.IsNavigationTo && !ViewModel.TakingPhoto)
            {
                ViewModel.UpdateQuestionInfo();
            }                
        }

        //NOTE FROM XAMARIN:
        //OnDisappearing is not always called.
        //(See https://github.com/xamarin/Xamarin.Forms/issues/3476)
        //So, you have to implement OnParentSet to perform similar operations.
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A parent change after showing, with no forward navigation and no disappearing,
            // disposes the view model and drops the content.
            if (ViewModel.IsInitialized && (!ViewModel.IsNavigationTo && !ViewModel.IsDisappearing))
            {
                ViewModel.Dispose();
                Content = null;
            }

            //Disposed the subscibe here when back previous page
            if (ViewModel.IsNavigationTo && ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                Content = null;
            }
        }

        async void CameraImageButton_Clicked(object sender, EventArgs e)
        {
            var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.Camera>();
            if (status != Xamarin.Essentials.PermissionStatus.Granted)
            {
                await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.Camera>();
            }
            // HandlePhotoData is passed as the photo page's callback and receives the captured
            // bytes.
            await Navigation.PushAsync(new PhotoPage(HandlePhotoData));
        }

        private async Task HandlePhotoData(byte[] imageData)
        {
            // The factory opens a new MemoryStream over the same bytes each time the source is
            // read.
            ImgSource = ImageSource.FromStream(() => new MemoryStream(imageData));
            //Workaround
            await Task.Delay(10);
        }

        protected void SetValue<T>(ref T backingField, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Equal values return early, so setting the same ImageSource instance twice raises
            // PropertyChanged once.
            if (EqualityComparer<T>.Default.Equals(backingField, value))
                return;

            backingField = value;
            OnPropertyChanged(propertyName);
        }
    }
}
