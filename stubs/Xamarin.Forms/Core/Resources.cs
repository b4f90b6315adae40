// Stand-in for Xamarin.Forms.Core resources and styles (ResourceDictionary with merged dictionaries, Style/Setter with BasedOn and implicit styles, OnPlatform/On).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class ResourceDictionary : IDictionary<string, object>
    {
        private readonly Dictionary<string, object> _inner = new Dictionary<string, object>();
        private readonly ObservableCollection<ResourceDictionary> _merged = new ObservableCollection<ResourceDictionary>();

        public ResourceDictionary()
        {
            _merged.CollectionChanged += OnMergedChanged;
        }

        /// <summary>
        /// The event is raised with EventArgs.Empty, so a listener learns only that something in
        /// this dictionary or a merged one changed and must look its keys up again. The internal
        /// ValuesChanged in Xamarin.Forms carries the changed key-value pairs.
        /// </summary>
        internal event EventHandler ValuesChanged;

        public ICollection<ResourceDictionary> MergedDictionaries => _merged;

        /// <summary>Where the dictionary was loaded from (XAML Source="..."); the XAML loader fills the content.</summary>
        public Uri Source { get; set; }

        public int Count => _inner.Count;
        public bool IsReadOnly => false;
        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;

        public object this[string key]
        {
            get
            {
                if (TryGetValue(key, out var value))
                {
                    return value;
                }
                throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            }
            set
            {
                _inner[key] = value;
                HasImplicitStyles |= value is Style style && key == style.TargetType.FullName;
                ValuesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>True once any dictionary holds an implicit style (lets elements skip the lookup until then).</summary>
        internal static bool HasImplicitStyles { get; private set; }

        public void Add(string key, object value)
        {
            if (_inner.ContainsKey(key))
            {
                throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            }
            _inner.Add(key, value);
            HasImplicitStyles |= value is Style style && key == style.TargetType.FullName;
            ValuesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>An implicit style: applies to every element of its TargetType below the dictionary's owner.</summary>
        public void Add(Style implicitStyle)
        {
            Add(implicitStyle.TargetType.FullName, implicitStyle);
        }

        public void Add(ResourceDictionary mergedResourceDictionary)
        {
            MergedDictionaries.Add(mergedResourceDictionary);
        }

        public bool ContainsKey(string key)
        {
            return _inner.ContainsKey(key);
        }

        public bool TryGetValue(string key, out object value)
        {
            // A null key gives false here after the merged dictionaries are searched. In
            // Xamarin.Forms, the inner Dictionary lookup throws ArgumentNullException for a null
            // key.
            if (key != null && _inner.TryGetValue(key, out value))
            {
                return true;
            }
            for (var i = _merged.Count - 1; i >= 0; i--)
            {
                if (_merged[i].TryGetValue(key, out value))
                {
                    return true;
                }
            }
            value = null;
            return false;
        }

        public bool Remove(string key)
        {
            var removed = _inner.Remove(key);
            if (removed)
            {
                ValuesChanged?.Invoke(this, EventArgs.Empty);
            }
            return removed;
        }

        public void Clear()
        {
            _inner.Clear();
            ValuesChanged?.Invoke(this, EventArgs.Empty);
        }

        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);

        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);

        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, arrayIndex);

        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => Remove(item.Key);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void OnMergedChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var dictionary in e.OldItems?.Cast<ResourceDictionary>() ?? Enumerable.Empty<ResourceDictionary>())
            {
                dictionary.ValuesChanged -= OnMergedValuesChanged;
            }
            foreach (var dictionary in e.NewItems?.Cast<ResourceDictionary>() ?? Enumerable.Empty<ResourceDictionary>())
            {
                dictionary.ValuesChanged += OnMergedValuesChanged;
            }
            ValuesChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnMergedValuesChanged(object sender, EventArgs e)
        {
            ValuesChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style(Type targetType)
        {
            TargetType = targetType ?? throw new ArgumentNullException(nameof(targetType));
        }

        public Type TargetType { get; }
        public bool ApplyToDerivedTypes { get; set; }
        public Style BasedOn { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal void Apply(BindableObject target)
        {
            foreach (var setter in AllSetters())
            {
                if (setter.Property == null)
                {
                    continue;
                }
                var value = setter.Value;
                if (value is string && setter.Property.ReturnType != typeof(string) && TypeConversion.TryConvertForProperty(value, setter.Property, out var converted))
                {
                    value = converted;
                }
                target.SetValueFromStyle(setter.Property, value);
            }
        }

        internal void Unapply(BindableObject target)
        {
            foreach (var setter in AllSetters().Where(s => s.Property != null))
            {
                target.ClearStyleValue(setter.Property);
            }
        }

        private IEnumerable<Setter> AllSetters()
        {
            return (BasedOn?.AllSetters() ?? Enumerable.Empty<Setter>()).Concat(Setters);
        }
    }

    [ContentProperty("Value")]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty("Platforms")]
    public class OnPlatform<T>
    {
        public IList<On> Platforms { get; } = new List<On>();
        public T Default { get; set; }

        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            foreach (var on in onPlatform.Platforms)
            {
                if (on.Platform != null && on.Platform.Contains(Device.RuntimePlatform) && TypeConversion.TryConvert(on.Value, typeof(T), out var value))
                {
                    return (T)value;
                }
            }
            return onPlatform.Default;
        }
    }

    [ContentProperty("Value")]
    public sealed class On
    {
        public IList<string> Platform { get; set; }
        public object Value { get; set; }
    }
}
