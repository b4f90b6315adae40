/*
 * Drives the question page's lifecycle: it wires navigation-bar and header events, saves and syncs
 * the current form, and handles back navigation and breadcrumb jumps. The constructor caches the
 * image and GPS controllers and hooks NavigatedTo. The NavigatedTo handler subscribes the
 * page-entering and page-leaving handlers, the save-to-sync link and the "SetupLocationListener"
 * message. On entering, the page listens for "FormList" to fill the Level2 and Level3 form lists.
 * On leaving, it drops that listener and the back-button handling, so the next entry subscribes
 * afresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Behaviors;


using Acr.UserDialogs;

using Xamarin.Forms.Internals;
using Questionnaire.Core.ViewModels;
using Questionnaire.Core.Models;
using Questionnaire.Core;
using Xamarin.Essentials;
using Questionnaire.Core.Services;
using MetaMedia;
using Plugin.CurrentActivity;

using System.ComponentModel;
using System.Diagnostics;

using Xamarin.Forms.Xaml.Diagnostics;
using SignaturePad.Forms;
using Couchbase.Lite;

namespace Questionnaire.Core.Pages {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel> {
        /// <summary>
        /// Cached singletons; the "SetupLocationListener" callbacks read coordinates from
        /// gpsController and write metadata values into imageController.
        /// </summary>
        private ImageController imageController = null;
        private Services.GPSLocationTraceCollectionController gpsController = null;
        /// <summary>
        /// Create a new QuestionInteractivePage instance
        /// </summary>
        public QuestionInteractivePage() : base("QuestionInteractivePage") {
            // Sets the active view name and the control singletons before InitializeComponent, so
            // controls built by the XAML see this page as the active view.
            Debug.WriteLine("Marker: QuestionInteractivePage.QuestionInteractivePage");
            Parameters.MainActiveView = "QuestionInteractivePage";
            Services.ElementControllers.ControlFactoryHelper.SetSingletons();
            InitializeComponent();
            this.Title = "Question";

            Services.ControlsService.SetParentPage(this);

            imageController = Services.ImageController.GetInstance;
            gpsController = Services.GPSLocationTraceCollectionController.GetInstance;
            // Event wiring waits for NavigatedTo rather than the constructor, because the view
            // model and navigation-bar controls are read there.
            NavigatedTo += this.PageOnAppearingHandler;
        }

        private void PageOnAppearingHandler(object sender, NavigatedToEventArgs e)
        {
            Debug.WriteLine("Marker: QuestionInteractivePage.PageOnAppearingHandler");

            Parameters.MainActiveView = "QuestionInteractivePage";
            // Once EventsSet is true this block is skipped, so the handlers it adds are not added
            // again on later visits.
            if (!EventsSet)
            {
                Services.ElementControllers.ControlFactoryHelper.SetSingletons();
                this.GridNavBar.EventManager.PageEntering += new EventHandler(PageEnteringHandler);
                this.GridNavBar.EventManager.PageLeaving += new EventHandler(PageLeavingHandler);
                this.GridNavBar.EventManager.PageEnter();
                // Every SaveFormEvent raised by the view model queues a task on the sync
                // controller.
                this.ViewModel.EventManager.SaveFormEvent += SyncService.GetSetSyncController().AddSyncTask;
                MessagingCenter.Subscribe<Object, String>(this, "SetupLocationListener", (source, parentValue) => {
                    // The coordinate string is split on commas: index 0 is latitude, 1 is
                    // longitude and 2 is accuracy. For "10.5,20.25,-1.0" it records latitude 10.5,
                    // longitude 20.25 and accuracy "None".
                    string[] GPS = gpsController.GetCoordinates().Split(',');
                    imageController.AddValue("DeviceTimestamp", now());
                    imageController.AddValue("IDAPIGenerator", DependencyService.Get<INetworkInterfaceMgr>().GetIPAddress());
                    imageController.AddValue("IDAPIUserdID", UserPreferences.Instance.EmailAddress);
                    imageController.AddValue("IDAPILongitude", GPS[1]);
                    imageController.AddValue("IDAPILatitude", GPS[0]);
                    // An accuracy of exactly "-1.0" is recorded as "None"; any other text is
                    // stored as given.
                    if (GPS[2] == "-1.0")
                        imageController.AddValue("IDAPIAccuracy", "None");
                    else
                        imageController.AddValue("IDAPIAccuracy", GPS[2]);
                });
                EventsSet = true;
            }
            this.GridNavBar.EventManager.SetPageTitle();



            // On Android the header control and breadcrumb are bound on every visit to the current
            // form.
            if (Device.RuntimePlatform == Device.Android)
            {
                this.Breadcrumb.BindingContext = this.ViewModel.CurrentForm;
                this.Breadcrumb.InitBinding(Controls.Breadcrumbs.BreadcrumbTemplate);                
                // Each handler is removed before it is added again, so repeated visits leave one
                // subscription. Removal matches because delegates built from the same target and
                // method compare equal.
                this.GridAndroidHeader.EventManager.PageEntering -= new EventHandler(PageEnteringHandler);
                this.GridAndroidHeader.EventManager.PageEntering += new EventHandler(PageEnteringHandler);
                this.GridAndroidHeader.EventManager.PageLeaving -= new EventHandler(PageLeavingHandler);
                this.GridAndroidHeader.EventManager.PageLeaving += new EventHandler(PageLeavingHandler);
                this.GridAndroidHeader.EventManager.PageEnter();
                this.GridNavBar.EventManager.SetPageTitle();
                // The same remove-then-add step keeps a single AddSyncTask subscription on
                // SaveFormEvent.
                this.ViewModel.EventManager.SaveFormEvent -= SyncService.GetSetSyncController().AddSyncTask;
                this.ViewModel.EventManager.SaveFormEvent += SyncService.GetSetSyncController().AddSyncTask;
                MessagingCenter.Subscribe<Object, String>(this, "SetupLocationListener", (source, parentValue) => {
                    string[] GPS = gpsController.GetCoordinates().Split(',');
                    imageController.AddValue("DeviceTimestamp", now());
                    imageController.AddValue("IDAPIGenerator", DependencyService.Get<INetworkInterfaceMgr>().GetIPAddress());
                    imageController.AddValue("IDAPIUserdID", UserPreferences.Instance.EmailAddress);
                    imageController.AddValue("IDAPILongitude", GPS[1]);
                    imageController.AddValue("IDAPILatitude", GPS[0]);
                    if (GPS[2] == "-1.0")
                        imageController.AddValue("IDAPIAccuracy", "None");
                    else
                        imageController.AddValue("IDAPIAccuracy", GPS[2]);
                });
            }
        }

        private void PageEnteringHandler(object sender, EventArgs e)
        {
            Debug.WriteLine("Marker: QuestionInteractivePage.PageEnteringHandler");

            // Records which page is active and makes this page the parent for controls created
            // afterwards.
            Parameters.MainActiveView = this.CurrentPage;

            Services.ControlsService.SetParentPage(this);

            // Both level lists are emptied first, so the Count() == 0 checks below let each list
            // reload after re-entry.
            this.ViewModel.level2FormList.Clear();
            this.ViewModel.level3FormList.Clear();
            // The payload must be a FormInstance, because it is cast to one below. Its string form
            // is also passed to GetForms as the parent value.
            MessagingCenter.Subscribe<Object, Object>(this, "FormList", (source, parentValue) => {
                ListView level2FormList = (ListView)this.ViewModel.LevelItems["Level2"];
                ListView level3FormList = (ListView)this.ViewModel.LevelItems["Level3"];
                // The Level2 list loads only when the view model reports a Level2 and the list is
                // still empty. It also waits for the prompt to return true.
                if (this.ViewModel.HasLevel2()&&this.ViewModel.level2FormList.Count() == 0)
                {
                    // Pairs the Level2 ListView with its parent values, so "RefreshList" receivers
                    // know which list to redraw.
                    object[] parentValues = new object[] { level2FormList, this.ViewModel.getParentValues("Level2") };
                    Models.FormInstance instance = (Models.FormInstance)parentValue;
                    Infrastructure.PromptForPluralForm.AskAsync(Int32.MaxValue).ContinueWith((t) =>
                    {
                        if (t.Result)
                        {
                            // Forms are looked up by the instance Guid, the level name and the
                            // parent value. Only after they are added is "RefreshList" sent.
                            this.ViewModel.level2FormList.AddRange(ViewModel.FormInstance.GetForms(instance.Guid, "Level2", parentValue.ToString()).ToList());
                            MessagingCenter.Send<Object, object[]>(this, "RefreshList", parentValues);
                        }
                    });
                }

                
                // Same flow as Level2, for the Level3 list and its parent values.
                if (this.ViewModel.HasLevel3()&&this.ViewModel.level3FormList.Count()==0)
                {
                    object[] parentValues = new object[] { level3FormList, this.ViewModel.getParentValues("Level3") };
                    Models.FormInstance instance = (Models.FormInstance)parentValue;
                    Infrastructure.PromptForPluralForm.AskAsync(Int32.MaxValue).ContinueWith((t) =>
                    {
                        if (t.Result)
                        {
                            this.ViewModel.level3FormList.AddRange(ViewModel.FormInstance.GetForms(instance.Guid, "Level3", parentValue.ToString()).ToList());
                            MessagingCenter.Send<Object, object[]>(this, "RefreshList", parentValues);
                        }
                    });
                }
                



            });
        }
        /// <summary>
        /// Undoes what entering set up: it drops the back-button events and the "FormList"
        /// subscription, so the next entry does not stack listeners.
        /// </summary>
        private void PageLeavingHandler(object sender, EventArgs e)
        {
            Debug.WriteLine("Marker: QuestionInteractivePage.PageLeavingHandler");

            Services.ControlsService.RemoveBackButtonEvents();
            MessagingCenter.Unsubscribe<Object, Object>(this, "FormList");
            MessagingCenter.Unsubscribe<Object, String>(this, "Complete");
        }

      
       

        /// <summary>
        /// QuestionInteractivePage_NavigatedFrom: Should save the form.
        /// This triggers code to start synching.
        /// It should only be called when the user leaves the app.
        /// </summary>
        /// <returns>void</returns>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        void QuestionInteractivePage_NavigatedFrom(System.Object sender, Xamarin.Forms.NavigatedFromEventArgs args) {
            // Any failure while saving is written to the debug log and not rethrown. The
            // back-button cleanup below still runs.
            Debug.WriteLine("Marker: QuestionInteractivePage.QuestionInteractivePage_NavigatedFrom");

            try {
                // Nothing is saved when there is no view model or no current form.
                if (ViewModel != null &&
                    ViewModel.CurrentForm != null) {
                    // Persist the form.
                    ViewModel.CurrentForm.FormInstance.Save();
                }
            } catch (Exception exc) {
                Debug.Write("Exception: " + exc);
            }
            // Clean up on page exit - remove the opject that manages the backbutton
            Services.ControlsService.RemoveBackButtonEvents();
        }



        /// <summary>
        /// Back navigation is passed to the view model's BackRecord. Returning true stops the
        /// platform's default page pop.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            Debug.WriteLine("Marker: QuestionInteractivePage.OnBackButtonPressed");

            if (ViewModel != null) {
                ViewModel.BackRecord(this, new EventArgs());            
            }

            // We return true because we handled the back button event.
            // ASSERT: back button behavior has been defined.
            return true;
        }

        #region ToolBar


        /// <summary>
        /// Synchronized locks on this instance for the whole call, so concurrent SaveMetadata calls
        /// on one page run one after another.
        /// </summary>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void SaveMetadata() {
            Debug.WriteLine("Marker: QuestionInteractivePage.SaveMetadata");

            ViewModel.SaveMetadata();
        }

        /// <summary>
        /// With null args nothing happens. Otherwise the form is saved and then the prompt is
        /// shown; its answer is not used.
        /// </summary>
        public void Save_Clicked(Object sender, CollectionEventArgs args) {
            Debug.WriteLine("Marker: QuestionInteractivePage.Save_Clicked");

            if (args != null)
            {
                DoSave();

                Infrastructure.PromptForPluralForm.AskAsync(Int32.MaxValue).ContinueWith((t) =>
                {
                });
            }
        }

        /// <summary>
        /// The "Force" message is sent on every call, even when nothing is saved.
        /// </summary>
        public void SaveData(Object sender, CollectionEventArgs args) {
            Debug.WriteLine("Marker: QuestionInteractivePage.SaveData");

            MessagingCenter.Send<Object, String>(this, "Force", "Force");
            // Saving happens only when args exist and list at least one item in ToSave.
            if (args != null && args.ToSave.Count > 0)
            {
                DoSave();
            }      
        }
    #endregion

        #region breadcrumb

        /// <summary>
        /// Rebuilds the chain of forms from the tapped breadcrumb and pushes each one in turn.
        /// </summary>
        private void BreadcrumbItem_Tapped(object sender, EventArgs e)
        {
            ((App)Xamarin.Forms.Application.Current).RemovePicker();
            // The sender must be a Breadcrumb, because its BoundForm is read straight away.
            var breadcrumb = sender as Controls.Breadcrumbs.Breadcrumb;
            Debug.WriteLine($"Breadcrumb Clicked to go to this instance {breadcrumb.BoundForm.Guid} with this description {breadcrumb.BoundForm.Description} and this value {breadcrumb.BoundForm.FormInstance.ExpectedNumber}");
            List<string> guids = new List<string>();
            Models.FormInstance parent = breadcrumb.BoundForm.FormInstance;
            // Collects Guids from the tapped form up through BackReference. The walk ends at a
            // null parent, or when a parent's Guid was already collected, so a circular chain
            // cannot loop forever.
            while (parent != null)
            {
                guids.Add(parent.Guid);
                parent = parent.BackReference();
                if (parent != null && guids.Contains(parent.Guid))
                    break;
            }
            Models.FormInstance previous = null;
            // Forms are pushed in collection order, and each push receives the instance returned
            // by the push before it. For tapped C with parent B and grandparent A, it pushes C
            // with null, then B with C, then A with B. If a push returns null, the next one gets
            // null.
            while(guids.Count>0)
            {
                previous = App.PushForm(guids[0], previous)?.FormInstance;
                guids.RemoveAt(0);
            }


        }



        #endregion
    }
}
