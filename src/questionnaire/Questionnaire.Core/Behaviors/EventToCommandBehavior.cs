/*
 * Hooks a view's event, chosen by name at run time, to an ICommand. On attach it records the view,
 * copies the view's BindingContext and keeps it in step. It then finds the event by reflection and
 * adds a delegate of that event's own type that points at OnEvent. Detaching, or changing
 * EventName, removes that delegate first. _view, _eventInfo and _handler are the shared state, and
 * Subscribe needs _view set before it runs.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Questionnaire.Core.Behaviors
{
    // Runs Command when the attached view raises the event named EventName (ItemTapped, ItemHolding, Unfocused...).
    // The command gets CommandParameter when one is bound (an entry's question), otherwise the event arguments turned
    // into the item by EventArgsConverter, otherwise, with UseInputParameter, the event arguments themselves.
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null, propertyChanged: OnEventNameChanged);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        public static readonly BindableProperty UseInputParameterProperty =
            BindableProperty.Create(nameof(UseInputParameter), typeof(bool), typeof(EventToCommandBehavior), false);

        /// <summary>
        /// OnEvent takes (object, object), so through delegate parameter variance one method can be
        /// bound to event handler types whose sender and argument parameters are reference types.
        /// </summary>
        private static readonly MethodInfo _handlerMethod =
            typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);

        private View _view;
        private EventInfo _eventInfo;
        private Delegate _handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public bool UseInputParameter
        {
            get => (bool)GetValue(UseInputParameterProperty);
            set => SetValue(UseInputParameterProperty, value);
        }

        public IValueConverter EventArgsConverter { get; set; }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            _view = bindable;
            // Copying the view's BindingContext lets the Command and CommandParameter bindings
            // resolve against the view's model; OnViewBindingContextChanged keeps it current.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;
            Subscribe();
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // Unsubscribe runs before _view is cleared because RemoveEventHandler needs the view
            // the handler was added to.
            Unsubscribe();
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            BindingContext = null;
            _view = null;
            base.OnDetachingFrom(bindable);
        }

        private static void OnEventNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = (EventToCommandBehavior)bindable;
            // Before attachment there is no view to hook; OnAttachedTo later subscribes with
            // whatever EventName holds at that point.
            if (behavior._view != null)
            {
                behavior.Unsubscribe();
                behavior.Subscribe();
            }
        }

        private void OnViewBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _view?.BindingContext;
        }

        private void Subscribe()
        {
            // A null or empty EventName hooks nothing and leaves _eventInfo null, so a later
            // Unsubscribe has nothing to remove.
            if (string.IsNullOrEmpty(EventName))
            {
                return;
            }
            // An unknown event name throws ArgumentException, either at attach time or when
            // EventName changes.
            _eventInfo = _view.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException($"EventToCommandBehavior: {_view.GetType().Name} has no event '{EventName}'");
            _handler = _handlerMethod.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(_view, _handler);
        }

        private void Unsubscribe()
        {
            if (_eventInfo != null && _handler != null)
            {
                _eventInfo.RemoveEventHandler(_view, _handler);
            }
            _eventInfo = null;
            _handler = null;
        }

        private void OnEvent(object sender, object eventArgs)
        {
            var command = Command;
            if (command == null)
            {
                return;
            }
            var parameter = CommandParameter;
            // An explicit CommandParameter wins. When a converter is set, its result is used even
            // if it is null. UseInputParameter is only consulted when no converter is set.
            if (parameter == null && EventArgsConverter != null)
            {
                parameter = EventArgsConverter.Convert(eventArgs, typeof(object), null, CultureInfo.CurrentUICulture);
            }
            else if (parameter == null && UseInputParameter)
            {
                parameter = eventArgs;
            }
            // CanExecute gets the same parameter that Execute gets, so a command that rejects null
            // skips events for which the converter found no item.
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
