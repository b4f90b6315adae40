/*
 * Holds one section cell for editing and reports it back when the user saves. SaveAndExit raises
 * Saving with the current SectionCell and then requests navigation back. Cancel navigates back
 * without raising Saving, so subscribers see only saved edits.
 */
using System;
using System.Windows.Input;
using Questionnaire.Core.Helper;
using Questionnaire.Core.Models;
using Xamarin.Forms;

namespace Questionnaire.Core.ViewModels
{
    public class SectionUpdateViewModel : BaseViewModel<SectionUpdateModel, CouchbaseContext>, IDisposable
    {
        private SectionCellModel _sectionCell;

        public ICommand SaveAndExitCommand => new Command(SaveAndExit);

        public ICommand CancelCommand => new Command(Cancel);

        public event EventHandler<EventArgs<SectionCellModel>> Saving;

        public string ProjectName => Model.UserSession.ProjectItem.ProjectName;

        public SectionCellModel SectionCell
        {
            get => _sectionCell;
            set { SetProperty(ref _sectionCell, value); }
        }

        public SectionUpdateViewModel(CouchbaseContext session, SectionCellModel sectionCell, bool immediateQuit = false) : base(session)
        {
            SectionCell = sectionCell;
            // With immediateQuit set, the view model asks to go back during construction, before
            // any caller can subscribe to Saving.
            if (immediateQuit)
            {
                RequestBack();
            }
        }

        public void SaveAndExit()
        {
            // Saving gets whatever SectionCell holds at this moment, including any edits made
            // through the bound properties.
            Saving?.Invoke(this, new EventArgs<SectionCellModel>(SectionCell));
            RequestBack();
        }

        public void Cancel()
        {
            RequestBack();
        }

        public void Dispose()
        {
            Model.Dispose();
            GC.Collect();
        }

    }
}
