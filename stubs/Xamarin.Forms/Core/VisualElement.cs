// Stand-in for Xamarin.Forms.Core (VisualElement, View, gestures, behaviors, effects): visual state, styles, resources, focus and size.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class VisualElement : Element, IResourcesProvider
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty TabIndexProperty = BindableProperty.Create(nameof(TabIndex), typeof(int), typeof(VisualElement), 0);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty FlowDirectionProperty = BindableProperty.Create(nameof(FlowDirection), typeof(FlowDirection), typeof(VisualElement), FlowDirection.MatchParent);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => ((VisualElement)b).UpdateStyle());
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.CreateReadOnly(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty WidthProperty = BindableProperty.CreateReadOnly(nameof(Width), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightProperty = BindableProperty.CreateReadOnly(nameof(Height), typeof(double), typeof(VisualElement), -1d);
        private static VisualElement _focused;
        private readonly OwnedCollection<Behavior> _behaviors;
        private Style _appliedStyle;

        public VisualElement()
        {
            _behaviors = new OwnedCollection<Behavior>(b => b.AttachTo(this), b => b.DetachFrom(this));
        }

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;
        public event EventHandler SizeChanged;

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty) && IsEnabledCore; set => SetValue(IsEnabledProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public int TabIndex { get => (int)GetValue(TabIndexProperty); set => SetValue(TabIndexProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public FlowDirection FlowDirection { get => (FlowDirection)GetValue(FlowDirectionProperty); set => SetValue(FlowDirectionProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);
        public double Width => (double)GetValue(WidthProperty);
        public double Height => (double)GetValue(HeightProperty);
        public IList<Behavior> Behaviors => _behaviors;
        /// <summary>
        /// Each read builds a new NavigationProxy, whereas in Xamarin.Forms an element keeps one
        /// proxy in its Navigation property.
        /// </summary>
        public INavigation Navigation => new NavigationProxy(this);
        public bool IsResourcesCreated => HasOwnResources;

        public ResourceDictionary Resources
        {
            get => OwnResources;
            set => OwnResources = value;
        }

        /// <summary>False when the element cannot be used for a reason of its own (a Button whose Command cannot execute).</summary>
        protected virtual bool IsEnabledCore => true;

        /// <summary>Takes the input focus (the previously focused element loses it): Focused is raised.</summary>
        public bool Focus()
        {
            if (IsFocused)
            {
                return true;
            }
            if (!IsEnabled || !IsVisible)
            {
                return false;
            }
            // The focused element is tracked in one static field, and the previous one is
            // unfocused directly. In Xamarin.Forms, Focus instead raises FocusChangeRequested for
            // the platform renderer, uses the renderer's result, and returns false when nothing
            // handles the request.
            _focused?.Unfocus();
            _focused = this;
            SetValueCore(IsFocusedProperty, true, FromLocal, null);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            if (!IsFocused)
            {
                return;
            }
            if (_focused == this)
            {
                _focused = null;
            }
            // IsFocused and Unfocused change here without any platform step, whereas Xamarin.Forms
            // only sends an unfocus request to the renderer, which then clears the focus.
            SetValueCore(IsFocusedProperty, false, FromLocal, null);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        /// <summary>Gives the element its size (pages get Application.ScreenSize when shown): OnSizeAllocated and SizeChanged on a change.</summary>
        internal void SetBounds(Rectangle bounds)
        {
            var changed = bounds.Width != Width || bounds.Height != Height;
            SetValueCore(WidthProperty, bounds.Width, FromLocal, null);
            SetValueCore(HeightProperty, bounds.Height, FromLocal, null);
            if (changed)
            {
                OnSizeAllocated(bounds.Width, bounds.Height);
                SizeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected virtual void OnSizeAllocated(double width, double height)
        {
        }

        internal void RefreshIsEnabled() => OnPropertyChanged(nameof(IsEnabled));

        internal override void OnResourcesChanged()
        {
            base.OnResourcesChanged();
            if (Style == null)
            {
                UpdateStyle();
            }
        }

        private void UpdateStyle()
        {
            var style = Style ?? FindImplicitStyle();
            if (style == _appliedStyle)
            {
                return;
            }
            _appliedStyle?.Unapply(this);
            _appliedStyle = style;
            style?.Apply(this);
        }

        /// <summary>The implicit style (keyed by type name) of this type, or of a base type when ApplyToDerivedTypes.</summary>
        private Style FindImplicitStyle()
        {
            if (!ResourceDictionary.HasImplicitStyles)
            {
                return null;
            }
            var own = GetType();
            for (var type = own; type != null && type != typeof(Element); type = type.BaseType)
            {
                if (TryGetResource(type.FullName ?? type.Name, out var found) && found is Style style && (type == own || style.ApplyToDerivedTypes))
                {
                    return style;
                }
            }
            return null;
        }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused)
        {
            VisualElement = visualElement;
            IsFocused = isFocused;
        }

        public bool IsFocused { get; }
        public VisualElement VisualElement { get; }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        private readonly OwnedCollection<IGestureRecognizer> _gestures;

        public View()
        {
            _gestures = new OwnedCollection<IGestureRecognizer>(g => OnChildAdded((Element)g), g => OnChildRemoved((Element)g));
        }

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers => _gestures;
        internal override IEnumerable<Element> OtherChildren => _gestures.Cast<Element>();
    }

    public interface IGestureRecognizer
    {
    }

    public class GestureRecognizer : Element, IGestureRecognizer
    {
        internal GestureRecognizer()
        {
        }
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);

        public event EventHandler Tapped;

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        /// <summary>For the host: the user tapped the view this recognizer is attached to (Command, then Tapped).</summary>
        public void SendTapped(View sender)
        {
            var parameter = CommandParameter;
            var command = Command;
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
            Tapped?.Invoke(sender, new TappedEventArgs(parameter));
        }
    }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter)
        {
            Parameter = parameter;
        }

        public object Parameter { get; }
    }

    public abstract class Behavior : BindableObject
    {
        private readonly Type _associatedType;

        internal Behavior(Type associatedType)
        {
            _associatedType = associatedType;
        }

        protected virtual void OnAttachedTo(BindableObject bindable)
        {
        }

        protected virtual void OnDetachingFrom(BindableObject bindable)
        {
        }

        internal void AttachTo(BindableObject bindable)
        {
            if (!_associatedType.IsInstanceOfType(bindable))
            {
                throw new InvalidOperationException("bindable not an instance of AssociatedType");
            }
            OnAttachedTo(bindable);
        }

        internal void DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);
    }

    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);
            OnAttachedTo((T)bindable);
        }

        protected virtual void OnAttachedTo(T bindable)
        {
        }

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            OnDetachingFrom((T)bindable);
            base.OnDetachingFrom(bindable);
        }

        protected virtual void OnDetachingFrom(T bindable)
        {
        }
    }
}
