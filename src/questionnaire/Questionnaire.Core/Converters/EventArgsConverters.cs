/*
 * Each converter pulls the item out of one event-argument type; Convert defers to ItemOf.
 * Arguments of any other type, or null, give null because of the as cast and the null-conditional
 * access.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using SfListView = Syncfusion.ListView.XForms;

namespace Questionnaire.Core.Converters
{
    // EventToCommandBehavior hands the event arguments to these; the view models' commands take the tapped item
    // (Command<SectionCellModel>, Command<ProjectListCellModel>, Command<DropdownCellModel>...).
    public abstract class EventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ItemOf(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Event arguments are never written back: the binding gets UnsetValue and leaves its
            // source alone.
            return BindableProperty.UnsetValue;
        }

        protected abstract object ItemOf(object eventArgs);
    }

    public class ItemTappedEventArgsConverter : EventArgsConverter
    {
        protected override object ItemOf(object eventArgs) => (eventArgs as ItemTappedEventArgs)?.Item;
    }

    public class SFItemTappedEventArgsConverter : EventArgsConverter
    {
        /// <summary>
        /// Syncfusion's list view carries the tapped item in ItemData.
        /// </summary>
        protected override object ItemOf(object eventArgs) => (eventArgs as SfListView.ItemTappedEventArgs)?.ItemData;
    }

    public class SFItemDoubleTappedEventArgsConverter : EventArgsConverter
    {
        protected override object ItemOf(object eventArgs) => (eventArgs as SfListView.ItemDoubleTappedEventArgs)?.ItemData;
    }

    public class SFItemHoldingEventArgsConverter : EventArgsConverter
    {
        protected override object ItemOf(object eventArgs) => (eventArgs as SfListView.ItemHoldingEventArgs)?.ItemData;
    }

    // The Loaded event carries no item; the command gets the arguments themselves.
    public class SFListViewLoadedEventArgsConverter : EventArgsConverter
    {
        /// <summary>
        /// Returns the arguments unchanged when they are ListViewLoadedEventArgs, and null
        /// otherwise.
        /// </summary>
        protected override object ItemOf(object eventArgs) => eventArgs as SfListView.ListViewLoadedEventArgs;
    }
}
