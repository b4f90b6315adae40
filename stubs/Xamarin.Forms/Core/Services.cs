// Stand-in for Xamarin.Forms.Core services (Device, Command, DependencyService/DependencyAttribute).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates the Xamarin.Forms Device, Command and DependencyService for running the app
    /// off-device. The platform is fixed, named sizes come from a fixed table and main-thread calls
    /// go to the host loop.
    /// </summary>
    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        /// <summary>
        /// This is always Android here, whereas Xamarin.Forms reports the platform the app actually
        /// runs on.
        /// </summary>
        public static string RuntimePlatform => Android;

        /// <summary>Runs the action on the host's main loop (inline when no loop was installed).</summary>
        public static void BeginInvokeOnMainThread(Action action) => HostLoop.Post(action);

        /// <summary>Starts the task on the host's main loop; the returned task ends when it does.</summary>
        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            var done = new TaskCompletionSource<bool>();
            BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await funcTask();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task;
        }

        /// <summary>Android's sizes (dp) for the named font sizes.</summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Title:
                    return 24;
                default:
                    return typeof(InputView).IsAssignableFrom(targetElementType) ? 18 : 14;
            }
        }
    }

    public class Command : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public Command(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// Unlike Xamarin.Forms, this stub does not reject a null execute: the wrapping lambda
        /// passes the base null check, and the failure only comes later, from Execute.
        /// </summary>
        public Command(Action execute) : this(o => execute())
        {
        }

        public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute())
        {
        }

        /// <summary>
        /// This event is never raised in this stub, which also lacks the ChangeCanExecute method of
        /// Xamarin.Forms.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);

    }

    /// <summary>A command whose parameter must be a T (null only for reference and nullable types), else it neither runs nor can execute.</summary>
    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o =>
        {
            if (IsValid(o))
            {
                execute((T)o);
            }
        })
        {
        }

        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o =>
        {
            if (IsValid(o))
            {
                execute((T)o);
            }
        }, o => IsValid(o) && canExecute((T)o))
        {
        }

        private static bool IsValid(object o) => o is T || (o == null && (!typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null));
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType)
        {
            Implementor = implementorType;
        }

        internal Type Implementor { get; }
    }

    /// <summary>Finds implementations through [assembly: Dependency(typeof(X))] in the loaded assemblies; one shared instance per service.</summary>
    public static class DependencyService
    {
        private static readonly List<Type> _types = new List<Type>();
        private static readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();
        private static readonly HashSet<Assembly> _scanned = new HashSet<Assembly>();

        public static T Get<T>() where T : class
        {
            lock (_types)
            {
                if (_instances.TryGetValue(typeof(T), out var existing))
                {
                    return (T)existing;
                }
                var type = Find(typeof(T));
                if (type == null)
                {
                    return null;
                }
                var instance = (T)Activator.CreateInstance(type, true);
                _instances[typeof(T)] = instance;
                return instance;
            }
        }

        private static Type Find(Type service)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && _scanned.Add(a)))
            {
                _types.AddRange(assembly.GetCustomAttributes<DependencyAttribute>().Select(a => a.Implementor));
            }
            return _types.FirstOrDefault(service.IsAssignableFrom);
        }
    }
}
