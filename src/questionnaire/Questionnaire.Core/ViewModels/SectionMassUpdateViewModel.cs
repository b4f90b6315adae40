/*
 * Shows a project's section cells so their not-applicable flags can be changed in bulk. The
 * constructor copies the cells into ItemList with incoming events turned off. Init then subscribes
 * to each cell's data-changed event, which saves that cell through Parent, turns the events back
 * on and scrolls to the target cell. UpdateSecitonInfo reloads each cell's section info from the
 * database. Dispose unsubscribes from the cells and disposes them.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Questionnaire.Core.Helper;
using Questionnaire.Core.Models;
using Questionnaire.Core.Util;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace Questionnaire.Core.ViewModels
{
    public class SectionMassUpdateViewModel : BaseViewModel, IDisposable
    {

        public ObservableCollection<SectionCellModel> _itemList;
        public SectionCellModel _selectedSection;
        /// <summary>
        /// Only flips NotApplicable; any saving happens through the cell's change event once Init
        /// has subscribed.
        /// </summary>
        public ICommand ChangeNACommand => new Command<SectionCellModel>((SectionCellModel item) => ChangeNASection(item));
        public string ProjectName { get; set; }
        public SectionModel<SectionCellModel> Parent { get; set; }
        public ObservableCollection<SectionCellModel> ItemList
        {
            get => _itemList;
            set => SetProperty(ref _itemList, value);
        }

        public SectionCellModel SelectedSection
        {
            get => _selectedSection;
            set => SetProperty(ref _selectedSection, value);
        }

        public SectionCellModel TargetItem { get; set; }

        public SectionMassUpdateViewModel(string projectName, SectionModel<SectionCellModel> parent, ObservableCollection<SectionCellModel> list,
                                          SectionCellModel targetItem)
        {
            ProjectName = projectName;
            Parent = parent;
            ItemList = new ObservableCollection<SectionCellModel>();

            TargetItem = targetItem;
            // The collection is new, but the items in it are the caller's own objects, and their
            // events stay off until Init attaches handlers.
            foreach (var item in list)
            {
                item.DisableIncomingEvent = true;
                ItemList.Add(item);
            }
        }

        public void Init(SfListView ctrl)
        {
            foreach (var item in ItemList)
            {
                item.SectionCellDataChanged += Item_SectionCellDataChanged;
                item.DisableIncomingEvent = false;
            }
            // Scrolls without animation, just far enough that the target cell becomes visible.
            ctrl.ScrollTo(TargetItem, Syncfusion.ListView.XForms.ScrollToPosition.MakeVisible, false);
        }

        private void Item_SectionCellDataChanged(object sender, System.EventArgs e)
        {
            Parent.Save((SectionCellModel) sender);
        }

        private void ChangeNASection(SectionCellModel item)
        {
            item.NotApplicable = !item.NotApplicable;
        }

        /// <summary>
        /// For each cell, loads the section item info for the current project and the cell's
        /// section id, applies the cell's NotApplicable flag to it, stores it on the cell and
        /// raises that cell's change notification.
        /// </summary>
        public void UpdateSecitonInfo()
        {
            foreach(var ss in ItemList)
            {
                var info = Util.Helpers.GetSectionItemInfo(Parent.UserSession.DocDatabase,
                                                           Parent.UserSession.ProjectItem.Qqi_Id,
                                                           ss.Qsi_Id);
                info.SetNotApplicable(ss.NotApplicable);
                ss.SectionItem = info;
                ss.RasiseSectionItemChanged();
            }
        }

        public void Dispose()
        {
            foreach (var item in ItemList)
            {
                item.SectionCellDataChanged -= Item_SectionCellDataChanged;
                // This also disposes the objects that came from the caller's list.
                item.Dispose();
            }
            GC.Collect();
        }
    }
}
