// Stand-in for Xamarin.Forms.Core (BindableObject, BindableProperty): property store with defaults, callbacks, style/local priority, bindings and BindingContext inheritance.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public enum BindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneWayToSource,
        OneTime
    }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public static readonly object UnsetValue = new object();

        private BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
            CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator, bool isReadOnly)
        {
            PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
            ReturnType = returnType ?? throw new ArgumentNullException(nameof(returnType));
            DeclaringType = declaringType;
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
            {
                defaultValue = Activator.CreateInstance(returnType);
            }
            else if (defaultValue != null && !returnType.IsInstanceOfType(defaultValue) && TypeConversion.TryConvert(defaultValue, returnType, out var converted))
            {
                defaultValue = converted;
            }
            DefaultValue = defaultValue;
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            ValidateValue = validateValue;
            PropertyChanged = propertyChanged;
            PropertyChanging = propertyChanging;
            CoerceValue = coerceValue;
            DefaultValueCreator = defaultValueCreator;
            IsReadOnly = isReadOnly;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        public bool IsReadOnly { get; }
        internal ValidateValueDelegate ValidateValue { get; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; }
        internal BindingPropertyChangingDelegate PropertyChanging { get; }
        internal CoerceValueDelegate CoerceValue { get; }
        internal CreateDefaultValueDelegate DefaultValueCreator { get; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false);
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            return Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged,
                propertyChanging, coerceValue, defaultValueCreator);
        }

        /// <summary>
        /// Returns the property itself rather than a BindablePropertyKey as in Xamarin.Forms;
        /// public SetValue throws for it, so only the internal SetValueCore can set it.
        /// </summary>
        internal static BindableProperty CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue)
        {
            return new BindableProperty(propertyName, returnType, declaringType, defaultValue, BindingMode.OneWayToSource, null, null, null, null, null, true);
        }

        internal object GetDefaultValue(BindableObject bindable) => DefaultValueCreator != null ? bindable.GetValue(this) : DefaultValue;

        public override string ToString() => (DeclaringType?.Name ?? "?") + "." + PropertyName;
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty =
            BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null);

        /// <summary>
        /// Only three sources are ranked here: a local value beats a style value, and both beat an
        /// inherited BindingContext. This stub has no separate rank for trigger setters or dynamic
        /// resources, unlike Xamarin.Forms.
        /// </summary>
        internal const byte FromLocal = 0;
        internal const byte FromStyle = 1;
        internal const byte FromInherited = 2;

        internal sealed class Slot
        {
            public object Value;
            public bool IsSet;
            public byte Source;
            public bool HasCreatedDefault;
            public object CreatedDefault;
            public BindingExpression Binding;
            public bool BindingFromStyle;
        }

        private readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();
        private object _inheritedContext;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        internal object InheritedBindingContext => _inheritedContext;

        public object GetValue(BindableProperty property)
        {
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }
            _slots.TryGetValue(property, out var slot);
            if (slot != null && slot.IsSet)
            {
                return slot.Value;
            }
            if (property.DefaultValueCreator != null)
            {
                if (slot == null)
                {
                    slot = new Slot();
                    _slots[property] = slot;
                }
                if (!slot.HasCreatedDefault)
                {
                    slot.HasCreatedDefault = true;
                    slot.CreatedDefault = property.DefaultValueCreator(this);
                }
                return slot.CreatedDefault;
            }
            return property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }
            if (property.IsReadOnly)
            {
                throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");
            }
            SetValueCore(property, value, FromLocal, null);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            SetBindingCore(targetProperty, binding, false);
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            bindable._inheritedContext = value;
            bindable._slots.TryGetValue(BindingContextProperty, out var slot);
            if (slot != null && slot.Binding != null)
            {
                slot.Binding.Apply();
                return;
            }
            if (slot != null && slot.IsSet && slot.Source != FromInherited)
            {
                return;
            }
            bindable.SetValueCore(BindingContextProperty, value, FromInherited, null);
        }

        protected void ApplyBindings()
        {
            foreach (var slot in _slots.Where(p => p.Value.Binding != null && p.Key != BindingContextProperty).Select(p => p.Value).ToList())
            {
                slot.Binding?.Apply();
            }
        }

        protected virtual void OnBindingContextChanged()
        {
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal void SetValueFromStyle(BindableProperty property, object value)
        {
            if (value is BindingBase binding)
            {
                SetBindingCore(property, binding, true);
                return;
            }
            SetValueCore(property, value, FromStyle, null);
        }

        internal void ClearStyleValue(BindableProperty property)
        {
            if (!_slots.TryGetValue(property, out var slot))
            {
                return;
            }
            if (slot.Binding != null && slot.BindingFromStyle)
            {
                slot.Binding.Unapply();
                slot.Binding = null;
                slot.BindingFromStyle = false;
                if (slot.IsSet && slot.Source == FromLocal)
                {
                    slot.Source = FromStyle;
                }
            }
            if (slot.IsSet && slot.Source == FromStyle)
            {
                ClearValueCore(property);
            }
        }

        internal void SetBindingCore(BindableProperty property, BindingBase binding, bool fromStyle)
        {
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }
            if (binding == null)
            {
                throw new ArgumentNullException(nameof(binding));
            }
            var slot = GetSlot(property);
            if (fromStyle && ((slot.Binding != null && !slot.BindingFromStyle) || (slot.IsSet && slot.Source == FromLocal)))
            {
                return;
            }
            slot.Binding?.Unapply();
            var expression = new BindingExpression(this, property, binding);
            slot.Binding = expression;
            slot.BindingFromStyle = fromStyle;
            expression.Apply();
        }

        internal void SetValueCore(BindableProperty property, object value, byte source, BindingExpression fromBinding)
        {
            var slot = GetSlot(property);
            if (source == FromStyle && slot.IsSet && slot.Source == FromLocal)
            {
                return;
            }
            if (source == FromInherited && slot.IsSet && slot.Source != FromInherited)
            {
                return;
            }
            if (value == BindableProperty.UnsetValue)
            {
                ClearValueCore(property);
                return;
            }
            if (!TypeConversion.TryConvert(value, property.ReturnType, out var converted))
            {
                // A value that cannot be converted throws here, unlike Xamarin.Forms, which logs a
                // warning and leaves the property unchanged.
                throw new ArgumentException($"Value {value ?? "null"} is an invalid value for {property} ({property.ReturnType.Name})", nameof(value));
            }
            value = converted;
            if (property.CoerceValue != null)
            {
                value = property.CoerceValue(this, value);
            }
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
            {
                throw new ArgumentException("Value is an invalid value for " + property.PropertyName, nameof(value));
            }
            var old = GetValue(property);
            var same = Equals(old, value);
            if (!same)
            {
                // Only the property's propertyChanging callback runs; this stub has no
                // PropertyChanging event and no OnPropertyChanging override point, unlike
                // Xamarin.Forms' BindableObject.
                property.PropertyChanging?.Invoke(this, old, value);
            }
            slot.Value = value;
            slot.IsSet = true;
            slot.Source = source;
            if (!same)
            {
                Changed(property, slot, old, value, fromBinding);
            }
        }

        private void ClearValueCore(BindableProperty property)
        {
            if (!_slots.TryGetValue(property, out var slot) || !slot.IsSet)
            {
                return;
            }
            var old = slot.Value;
            slot.IsSet = false;
            if (property == BindingContextProperty)
            {
                slot.IsSet = true;
                slot.Source = FromInherited;
                slot.Value = _inheritedContext;
            }
            var value = GetValue(property);
            if (!Equals(old, value))
            {
                property.PropertyChanging?.Invoke(this, old, value);
                Changed(property, slot, old, value, null);
            }
        }

        private void Changed(BindableProperty property, Slot slot, object old, object value, BindingExpression fromBinding)
        {
            if (slot.Binding != null && slot.Binding != fromBinding)
            {
                slot.Binding.OnTargetChanged(value);
            }
            OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, old, value);
            if (property == BindingContextProperty)
            {
                ApplyBindings();
                OnBindingContextChanged();
            }
        }

        private Slot GetSlot(BindableProperty property)
        {
            if (!_slots.TryGetValue(property, out var slot))
            {
                slot = new Slot();
                _slots[property] = slot;
            }
            return slot;
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
        {
            self.SetBinding(targetProperty, new Binding(path, mode, converter, null, stringFormat));
        }
    }
}
