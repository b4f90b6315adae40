// Stand-in for Xamarin.Forms.Core (Element, Effect, RoutingEffect, NameScope): the element tree, parents, BindingContext inheritance, resource lookup and names.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public interface IResourcesProvider
    {
        bool IsResourcesCreated { get; }

        ResourceDictionary Resources { get; set; }
    }

    public abstract class Element : BindableObject
    {
        public static readonly BindableProperty AutomationIdProperty =
            BindableProperty.Create(nameof(AutomationId), typeof(string), typeof(Element), null);

        private static readonly IReadOnlyList<Element> _none = new Element[0];
        private Element _parent;
        private string _styleId;

        public string AutomationId
        {
            get => (string)GetValue(AutomationIdProperty);
            // Setting AutomationId again just replaces the value in this stub, unlike
            // Xamarin.Forms, which throws InvalidOperationException once it has been set.
            set => SetValue(AutomationIdProperty, value);
        }

        public string StyleId
        {
            get => _styleId;
            set
            {
                if (_styleId != value)
                {
                    _styleId = value;
                    OnPropertyChanged();
                }
            }
        }

        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value)
                {
                    return;
                }
                _parent = value;
                SetInheritedBindingContext(this, value?.BindingContext);
                OnAncestryChanged();
                OnParentSet();
                OnPropertyChanged();
            }
        }

        /// <summary>The platform effects attached to the element (the host plays their platform side).</summary>
        public IList<Effect> Effects { get; } = new List<Effect>();

        /// <summary>The visual children (content, layout children, list cells, a cell's view): what the host walks.</summary>
        public virtual IReadOnlyList<Element> LogicalChildren => _none;

        /// <summary>Children that are not part of the visual tree but inherit the BindingContext (gestures, menu items, spans).</summary>
        internal virtual IEnumerable<Element> OtherChildren => _none;

        public object FindByName(string name)
        {
            for (var element = this; element != null; element = element.Parent)
            {
                var scope = NameScope.GetNameScope(element);
                if (scope != null)
                {
                    return scope.FindByName(name);
                }
            }
            return null;
        }

        /// <summary>Sets the property to the resource found now (resources do not change after the app starts here).</summary>
        public void SetDynamicResource(BindableProperty property, string key)
        {
            // A key that is not found leaves the property untouched, and a value that is found is
            // copied once. Xamarin.Forms instead keeps the property linked to the key and updates
            // it whenever the resource is added or changed.
            if (TryGetResource(key, out var value))
            {
                SetValue(property, value);
            }
        }

        /// <summary>Looks a resource up in this element's and its parents' Resources, then in Application.Current.Resources.</summary>
        public bool TryGetResource(string key, out object value)
        {
            Element last = null;
            for (var element = this; element != null; element = element.Parent)
            {
                if (element is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out value))
                {
                    return true;
                }
                last = element;
            }
            var app = Application.Current;
            if (app != null && last != app && app.IsResourcesCreated && app.Resources.TryGetValue(key, out value))
            {
                return true;
            }
            value = null;
            return false;
        }

        private ResourceDictionary _resources;

        /// <summary>The Resources of a VisualElement or the Application: created on first use; changes reach the elements below.</summary>
        internal ResourceDictionary OwnResources
        {
            get
            {
                if (_resources == null)
                {
                    OwnResources = new ResourceDictionary();
                }
                return _resources;
            }
            set
            {
                if (_resources == value)
                {
                    return;
                }
                if (_resources != null)
                {
                    _resources.ValuesChanged -= OnOwnResourcesChanged;
                }
                _resources = value;
                if (_resources != null)
                {
                    _resources.ValuesChanged += OnOwnResourcesChanged;
                }
                OnAncestryChanged();
            }
        }

        internal bool HasOwnResources => _resources != null;

        private void OnOwnResourcesChanged(object sender, EventArgs e) => OnAncestryChanged();

        /// <summary>The parent chain or the resources above changed: re-resolve implicit styles below.</summary>
        internal void OnAncestryChanged()
        {
            OnResourcesChanged();
            foreach (var child in LogicalChildren.Concat(OtherChildren).ToList())
            {
                child.OnAncestryChanged();
            }
        }

        internal virtual void OnResourcesChanged()
        {
        }

        protected virtual void OnParentSet()
        {
        }

        protected virtual void OnChildAdded(Element child)
        {
            child.Parent = this;
        }

        protected virtual void OnChildRemoved(Element child)
        {
            if (child.Parent == this)
            {
                child.Parent = null;
            }
        }

        protected override void OnBindingContextChanged()
        {
            var context = BindingContext;
            foreach (var child in LogicalChildren.Concat(OtherChildren).ToList())
            {
                SetInheritedBindingContext(child, context);
            }
            base.OnBindingContextChanged();
        }

        internal static IReadOnlyList<Element> One(Element element) => element == null ? _none : new[] { element };

        /// <summary>A single-child property (Content, FormattedText...) changed: the old child leaves, the new one joins.</summary>
        internal void Swap(Element old, Element value)
        {
            if (old != null)
            {
                OnChildRemoved(old);
            }
            if (value != null)
            {
                OnChildAdded(value);
            }
        }
    }

    public class Effect
    {
        internal Effect()
        {
        }
    }

    /// <summary>An effect whose platform part is found by its name (here: the console host finds it by type).</summary>
    public class RoutingEffect : Effect
    {
        /// <summary>
        /// The effectId argument is ignored in this stub, unlike Xamarin.Forms, which uses it to
        /// resolve the registered platform effect.
        /// </summary>
        protected RoutingEffect(string effectId)
        {
        }
    }

    /// <summary>A collection that tells its owner when items come and go (layout children, gestures, behaviors...).</summary>
    internal class OwnedCollection<T> : ObservableCollection<T>
    {
        private readonly Action<T> _added;
        private readonly Action<T> _removed;

        public OwnedCollection(Action<T> added, Action<T> removed)
        {
            _added = added;
            _removed = removed;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _added?.Invoke(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            _removed?.Invoke(item);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            _removed?.Invoke(old);
            _added?.Invoke(item);
        }

        protected override void ClearItems()
        {
            var items = this.ToList();
            base.ClearItems();
            foreach (var item in items)
            {
                _removed?.Invoke(item);
            }
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            return (T)element.FindByName(name);
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);

        void RegisterName(string name, object scopedElement);

    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty =
            BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);

        private readonly Dictionary<string, object> _names = new Dictionary<string, object>();

        public static INameScope GetNameScope(BindableObject bindable)
        {
            return (INameScope)bindable.GetValue(NameScopeProperty);
        }

        public static void SetNameScope(BindableObject bindable, INameScope value)
        {
            if (bindable.GetValue(NameScopeProperty) == null)
            {
                bindable.SetValue(NameScopeProperty, value);
            }
        }

        public object FindByName(string name)
        {
            return name != null && _names.TryGetValue(name, out var found) ? found : null;
        }

        public void RegisterName(string name, object scopedElement)
        {
            if (_names.ContainsKey(name))
            {
                throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            }
            _names[name] = scopedElement;
        }
    }
}
