// Stand-in for Syncfusion.XForms.TabView (SfTabView, SfTabItem): the tab headers are buttons that select their tab;
// only the selected tab's content is on screen, every tab's content shares the view's BindingContext.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    public class SfTabItem : BindableObject
    {
        public string Title { get; set; }

        public double TitleFontSize { get; set; }

        public View Content { get; set; }
    }

    public class SfTabView : View
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfTabView)b).OnAncestryChanged());

        private readonly List<Button> _headers = new List<Button>();

        public SfTabView()
        {
            var items = new ObservableCollection<SfTabItem>();
            items.CollectionChanged += (s, e) =>
            {
                // Only added items are handled: a removed or replaced tab keeps its header button
                // and child, and a later Title change never reaches the header, unlike Syncfusion,
                // which updates its headers.
                foreach (SfTabItem item in e.NewItems ?? new SfTabItem[0])
                {
                    var header = new Button { Text = item.Title };
                    header.Clicked += (sender, args) => SelectedIndex = Items.IndexOf(item);
                    _headers.Add(header);
                    OnChildAdded(header);
                    if (item.Content != null)
                    {
                        OnChildAdded(item.Content);
                    }
                }
            };
            Items = items;
        }

        public IList<SfTabItem> Items { get; }

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        public int VisibleHeaderCount { get; set; }

        public override IReadOnlyList<Element> LogicalChildren =>
            _headers.Cast<Element>().Concat(Items.Where((item, i) => i == SelectedIndex && item.Content != null).Select(item => item.Content)).ToList();

        internal override IEnumerable<Element> OtherChildren =>
            base.OtherChildren.Concat(Items.Where((item, i) => i != SelectedIndex && item.Content != null).Select(item => item.Content));
    }
}
