// Stand-in for Xamarin.Forms.Core bindings (BindingBase, Binding, RelativeBindingSource, IValueConverter) and the engine that runs them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public Binding()
        {
        }

        /// <summary>
        /// A null path is treated here as the empty path, so the binding uses the source itself,
        /// while the Xamarin.Forms constructor throws ArgumentNullException for a null path and
        /// ArgumentException for a blank one.
        /// </summary>
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }

        /// <summary>The binding's source instead of the BindingContext: an object, or a RelativeBindingSource.</summary>
        public object Source { get; set; }
    }

    public enum RelativeBindingSourceMode
    {
        TemplatedParent,
        Self,
        FindAncestor,
        FindAncestorBindingContext
    }

    public sealed class RelativeBindingSource
    {
        public RelativeBindingSource(RelativeBindingSourceMode mode, Type ancestorType = null, int ancestorLevel = 1)
        {
            Mode = mode;
            AncestorType = ancestorType;
            AncestorLevel = ancestorLevel < 1 ? 1 : ancestorLevel;
        }

        public static RelativeBindingSource Self { get; } = new RelativeBindingSource(RelativeBindingSourceMode.Self);
        public static RelativeBindingSource TemplatedParent { get; } = new RelativeBindingSource(RelativeBindingSourceMode.TemplatedParent);
        public RelativeBindingSourceMode Mode { get; }
        public Type AncestorType { get; }
        public int AncestorLevel { get; }
    }

    /// <summary>One binding applied to one target property: walks the dotted path, listens along it, converts, writes back.</summary>
    internal sealed class BindingExpression
    {
        private static readonly Dictionary<(Type, string), PropertyInfo> _properties = new Dictionary<(Type, string), PropertyInfo>();
        private readonly BindableObject _target;
        private readonly BindableProperty _property;
        private readonly string[] _path;
        private readonly List<Action> _unsubscribe = new List<Action>();
        private object _leafObject;
        private PropertyInfo _leafProperty;
        private bool _applying;
        private bool _detached;

        public BindingExpression(BindableObject target, BindableProperty property, BindingBase binding)
        {
            _target = target;
            _property = property;
            Binding = binding;
            var path = ((binding as Binding)?.Path ?? "").Trim();
            _path = path == "" || path == "." ? new string[0] : path.Split('.').Select(p => p.Trim()).ToArray();
        }

        public BindingBase Binding { get; }

        private BindingMode Mode => Binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : Binding.Mode;

        /// <summary>Source to target: resolves the source and the path (listening on every step), converts and sets the target.</summary>
        public void Apply()
        {
            if (_detached)
            {
                return;
            }
            var mode = Mode;
            Unsubscribe();
            _leafObject = null;
            _leafProperty = null;
            var ok = TryResolveSource(mode != BindingMode.OneTime, out var current);
            for (var i = 0; ok && i < _path.Length; i++)
            {
                var name = _path[i];
                if (current == null)
                {
                    ok = false;
                    break;
                }
                if (mode != BindingMode.OneTime && current is INotifyPropertyChanged notifier)
                {
                    ListenTo(notifier, changed => changed == name);
                }
                var property = FindProperty(current.GetType(), name);
                if (i == _path.Length - 1)
                {
                    _leafObject = current;
                    _leafProperty = property;
                }
                ok = property?.GetMethod != null && TryGet(property, current, out current);
            }
            if (mode == BindingMode.OneWayToSource)
            {
                WriteBack(_target.GetValue(_property));
                return;
            }
            var value = ok ? current : _property.GetDefaultValue(_target);
            if (ok && Binding is Binding b && b.Converter != null)
            {
                value = b.Converter.Convert(value, _property.ReturnType, b.ConverterParameter, CultureInfo.CurrentUICulture);
            }
            if (ok && Binding.StringFormat != null && value != null)
            {
                value = string.Format(CultureInfo.CurrentCulture, Binding.StringFormat, value);
            }
            if (value == BindableProperty.UnsetValue)
            {
                value = _property.GetDefaultValue(_target);
            }
            if (!TypeConversion.TryConvert(value, _property.ReturnType, out var converted))
            {
                return;
            }
            _applying = true;
            try
            {
                _target.SetValueCore(_property, converted, BindableObject.FromLocal, this);
            }
            finally
            {
                _applying = false;
            }
        }

        public void Unapply()
        {
            _detached = true;
            Unsubscribe();
        }

        /// <summary>The target property changed by itself (the user typed): TwoWay and OneWayToSource bindings write it back.</summary>
        public void OnTargetChanged(object value)
        {
            var mode = Mode;
            if (!_applying && !_detached && (mode == BindingMode.TwoWay || mode == BindingMode.OneWayToSource))
            {
                WriteBack(value);
            }
        }

        private void WriteBack(object value)
        {
            if (_leafObject == null || _leafProperty?.SetMethod == null || !_leafProperty.SetMethod.IsPublic)
            {
                return;
            }
            if (Binding is Binding b && b.Converter != null)
            {
                value = b.Converter.ConvertBack(value, _leafProperty.PropertyType, b.ConverterParameter, CultureInfo.CurrentUICulture);
            }
            if (value != BindableProperty.UnsetValue && TypeConversion.TryConvert(value, _leafProperty.PropertyType, out var converted))
            {
                _leafProperty.SetValue(_leafObject, converted);
            }
        }

        private bool TryResolveSource(bool listen, out object source)
        {
            source = (Binding as Binding)?.Source;
            if (source is RelativeBindingSource relative)
            {
                source = relative.Mode == RelativeBindingSourceMode.Self ? _target : null;
                // A TemplatedParent source never resolves in this stub, so the target falls back
                // to its property's default value, unlike Xamarin.Forms, which binds to the
                // templated parent of the element inside a control template.
                return relative.Mode == RelativeBindingSourceMode.Self || (relative.Mode != RelativeBindingSourceMode.TemplatedParent && FindAncestor(relative, listen, out source));
            }
            if (source == null)
            {
                source = _property == BindableObject.BindingContextProperty ? _target.InheritedBindingContext : _target.BindingContext;
            }
            return true;
        }

        /// <summary>The AncestorLevel-th ancestor of the AncestorType (or, for a non-element type, the ancestor's BindingContext of that type).</summary>
        private bool FindAncestor(RelativeBindingSource relative, bool listen, out object found)
        {
            found = null;
            var type = relative.AncestorType ?? typeof(object);
            var byContext = relative.Mode == RelativeBindingSourceMode.FindAncestorBindingContext || !typeof(Element).IsAssignableFrom(type);
            var level = relative.AncestorLevel;
            object lastContext = null;
            for (var element = _target as Element; element != null; element = element.Parent)
            {
                if (listen)
                {
                    ListenTo(element, name => name == nameof(Element.Parent) || name == nameof(BindableObject.BindingContext));
                }
                var candidate = byContext ? element.Parent?.BindingContext : element.Parent;
                if (candidate != null && type.IsInstanceOfType(candidate) && !(byContext && ReferenceEquals(candidate, lastContext)))
                {
                    lastContext = candidate;
                    if (--level == 0)
                    {
                        if (listen)
                        {
                            ListenTo(element.Parent, name => name == nameof(BindableObject.BindingContext));
                        }
                        found = candidate;
                        return true;
                    }
                }
            }
            return false;
        }

        private void ListenTo(INotifyPropertyChanged source, Func<string, bool> matches)
        {
            PropertyChangedEventHandler handler = (s, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || matches(e.PropertyName))
                {
                    Reapply();
                }
            };
            source.PropertyChanged += handler;
            _unsubscribe.Add(() => source.PropertyChanged -= handler);
        }

        /// <summary>A source changed; off the main loop (a background task's view model) the update is posted to it.</summary>
        private void Reapply()
        {
            if (HostLoop.IsOnLoopThread)
            {
                Apply();
            }
            else
            {
                HostLoop.Post(Apply);
            }
        }

        private void Unsubscribe()
        {
            _unsubscribe.ForEach(action => action());
            _unsubscribe.Clear();
        }

        private static bool TryGet(PropertyInfo property, object source, out object value)
        {
            try
            {
                value = property.GetValue(source);
                return true;
            }
            catch (TargetInvocationException ex)
            {
                Console.Error.WriteLine($"ERROR: binding {property.DeclaringType?.Name}.{property.Name} threw {ex.InnerException}");
                value = null;
                return false;
            }
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            lock (_properties)
            {
                if (!_properties.TryGetValue((type, name), out var found))
                {
                    for (var t = type; t != null && found == null; t = t.BaseType)
                    {
                        found = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    }
                    // Indexer properties are rejected here, and the path is split only on dots, so
                    // a step like "Items[0]" finds no property and the target gets its default
                    // value, unlike Xamarin.Forms, which resolves indexer steps in binding paths.
                    found = found != null && found.GetIndexParameters().Length == 0 ? found : null;
                    _properties[(type, name)] = found;
                }
                return found;
            }
        }
    }
}
