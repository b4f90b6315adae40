// Stand-in for Acr.UserDialogs (UserDialogs.Instance: alerts, confirms, loading): the dialogs a console host shows.
// Alerts and loading messages go to UserDialogs.Messages for the host to print; a confirm stays in UserDialogs.Pending
// until the host's user answers it (PendingDialog.Answer); while loading is shown the host loop counts as busy.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Xamarin.Forms.Internals;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
        Clear,
        Gradient,
        None
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; } = "Ok";

        public string CancelText { get; set; } = "Cancel";
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);

        Task AlertAsync(string message, string title = null, string okText = null);

        Task<bool> ConfirmAsync(ConfirmConfig config);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);

        void ShowLoading(string title = null, MaskType? maskType = null);

        void HideLoading();
    }

    // A dialog waiting for the user: Kind is "confirm"; Options are the button texts.
    public sealed class PendingDialog
    {
        private readonly TaskCompletionSource<bool> _result = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal PendingDialog(string kind, string title, string message, string[] options)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Options = options;
        }

        public string Kind { get; }

        public string Title { get; }

        public string Message { get; }

        public IReadOnlyList<string> Options { get; }

        internal Task<bool> Result => _result.Task;

        // Presses the button with this text (case ignored); false if the dialog has no such button.
        public bool Answer(string text)
        {
            var index = Options.ToList().FindIndex(o => string.Equals(o, text?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                return false;
            }
            UserDialogs.Close(this);
            _result.TrySetResult(index == 0);
            return true;
        }
    }

    public static class UserDialogs
    {
        private static readonly object _lock = new object();
        private static readonly List<PendingDialog> _pending = new List<PendingDialog>();
        private static string _loadingText;
        private static bool _busyCheckAdded;

        public static IUserDialogs Instance { get; set; } = new Dialogs();

        // Lines for the host to print: "ALERT: title: message", "LOADING: text".
        public static ConcurrentQueue<string> Messages { get; } = new ConcurrentQueue<string>();

        // The oldest dialog still waiting for an answer, or null.
        public static PendingDialog Pending
        {
            get
            {
                lock (_lock)
                {
                    return _pending.FirstOrDefault();
                }
            }
        }

        // The text of the loading indicator on screen, or null when none is shown.
        public static string LoadingText
        {
            get
            {
                lock (_lock)
                {
                    return _loadingText;
                }
            }
            private set
            {
                lock (_lock)
                {
                    _loadingText = value;
                }
                if (value != null)
                {
                    Messages.Enqueue("LOADING: " + value);
                }
            }
        }

        public static void Init(Activity activity)
        {
            lock (HostLoop.BusyChecks)
            {
                if (!_busyCheckAdded)
                {
                    // Work is still running while the spinner turns, unless it waits for the user's answer.
                    HostLoop.BusyChecks.Add(() => LoadingText != null && Pending == null);
                    // So is a command's async handler, unless it waits for the user's answer.
                    HostLoop.BusyChecks.Add(() => HostLoop.PendingOperations > 0 && Pending == null);
                    _busyCheckAdded = true;
                }
            }
        }

        // Takes every message queued so far, oldest first.
        public static List<string> TakeMessages()
        {
            var list = new List<string>();
            while (Messages.TryDequeue(out var line))
            {
                list.Add(line);
            }
            return list;
        }

        internal static void Close(PendingDialog dialog)
        {
            lock (_lock)
            {
                _pending.Remove(dialog);
            }
        }

        private static Task<bool> Open(PendingDialog dialog)
        {
            lock (_lock)
            {
                _pending.Add(dialog);
            }
            return dialog.Result;
        }

        private sealed class Dialogs : IUserDialogs
        {
            public IDisposable Alert(string message, string title = null, string okText = null)
            {
                Messages.Enqueue("ALERT: " + (string.IsNullOrEmpty(title) ? "" : title + ": ") + message);
                return new Shown();
            }

            public Task AlertAsync(string message, string title = null, string okText = null)
            {
                Alert(message, title, okText);
                return Task.CompletedTask;
            }

            public Task<bool> ConfirmAsync(ConfirmConfig config)
            {
                return Open(new PendingDialog("confirm", config.Title, config.Message, new[] { config.OkText, config.CancelText }));
            }

            public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
            {
                var config = new ConfirmConfig { Message = message, Title = title };
                config.OkText = okText ?? config.OkText;
                config.CancelText = cancelText ?? config.CancelText;
                return ConfirmAsync(config);
            }

            public void ShowLoading(string title = null, MaskType? maskType = null)
            {
                LoadingText = title ?? "Loading";
            }

            public void HideLoading()
            {
                LoadingText = null;
            }
        }

        // An alert is printed at once; there is nothing left on screen to dismiss.
        private sealed class Shown : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
