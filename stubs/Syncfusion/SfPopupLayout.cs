// Stand-in for Syncfusion.SfPopupLayout.XForms (SfPopupLayout, PopupView) and its Android renderer: open popups are listed for the console host.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.Core
{
    public class CancelEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }
}

namespace Syncfusion.XForms.Android.PopupLayout
{
    public class SfPopupLayoutRenderer
    {
        public static bool IsInitialized { get; private set; }

        public static void Init()
        {
            IsInitialized = true;
        }
    }
}

namespace Syncfusion.XForms.PopupLayout
{
    using Syncfusion.XForms.Core;

    /// <summary>
    /// A popup over the page. Show realizes PopupView's content (its template's buttons exist when Opening is raised),
    /// raises Opening (cancelable) and lists the popup in
    /// <see cref="OpenPopups"/>; Dismiss raises Closing (cancelable) and takes it out again.
    /// </summary>
    public class SfPopupLayout : ContentView
    {
        public static readonly BindableProperty PopupViewProperty = BindableProperty.Create(nameof(PopupView), typeof(PopupView), typeof(SfPopupLayout), null,
            propertyChanged: (b, o, n) => ((SfPopupLayout)b).OnPopupViewChanged((PopupView)o, (PopupView)n),
            defaultValueCreator: b => ((SfPopupLayout)b).CreateDefaultPopupView());

        private static readonly List<SfPopupLayout> _openPopups = new List<SfPopupLayout>();

        public event EventHandler<CancelEventArgs> Opening;

        public event EventHandler<CancelEventArgs> Closing;

        /// <summary>For the host: the popups on screen, oldest first; each shows its PopupView (header, content, footer).</summary>
        public static IReadOnlyList<SfPopupLayout> OpenPopups => _openPopups;

        public PopupView PopupView { get => (PopupView)GetValue(PopupViewProperty); set => SetValue(PopupViewProperty, value); }

        public bool IsOpen { get; private set; }

        /// <summary>Where Show(x, y) placed the popup; null when centred.</summary>
        public Point? Position { get; private set; }

        internal override IEnumerable<Element> OtherChildren => Element.One(PopupView);

        public void Show()
        {
            Open(null);
        }

        public void Show(double x, double y)
        {
            Open(new Point(x, y));
        }

        public void Dismiss()
        {
            if (!IsOpen)
            {
                return;
            }
            var args = new CancelEventArgs();
            Closing?.Invoke(this, args);
            if (args.Cancel)
            {
                return;
            }
            IsOpen = false;
            _openPopups.Remove(this);
            PopupView.Content = null;
        }

        private void Open(Point? position)
        {
            if (IsOpen)
            {
                return;
            }
            PopupView.Realize();
            var args = new CancelEventArgs();
            Opening?.Invoke(this, args);
            if (args.Cancel)
            {
                PopupView.Content = null;
                return;
            }
            Position = position;
            IsOpen = true;
            _openPopups.Add(this);
        }

        private PopupView CreateDefaultPopupView()
        {
            var view = new PopupView();
            view.Parent = this;
            return view;
        }

        private void OnPopupViewChanged(PopupView oldValue, PopupView newValue)
        {
            if (oldValue != null)
            {
                OnChildRemoved(oldValue);
            }
            if (newValue != null)
            {
                OnChildAdded(newValue);
            }
        }
    }

    /// <summary>The popup's frame: a header title, the content made from ContentTemplate, and accept/decline buttons.</summary>
    public class PopupView : ContentView
    {
        public static readonly BindableProperty HeaderTitleProperty = BindableProperty.Create(nameof(HeaderTitle), typeof(string), typeof(PopupView), "Title");
        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(PopupView), null);
        public static readonly BindableProperty ShowHeaderProperty = BindableProperty.Create(nameof(ShowHeader), typeof(bool), typeof(PopupView), true);
        public static readonly BindableProperty ShowFooterProperty = BindableProperty.Create(nameof(ShowFooter), typeof(bool), typeof(PopupView), true);
        public static readonly BindableProperty ShowCloseButtonProperty = BindableProperty.Create(nameof(ShowCloseButton), typeof(bool), typeof(PopupView), false);
        public static readonly BindableProperty AcceptButtonTextProperty = BindableProperty.Create(nameof(AcceptButtonText), typeof(string), typeof(PopupView), "ACCEPT");
        public static readonly BindableProperty AcceptCommandProperty = BindableProperty.Create(nameof(AcceptCommand), typeof(ICommand), typeof(PopupView), null);

        public string HeaderTitle { get => (string)GetValue(HeaderTitleProperty); set => SetValue(HeaderTitleProperty, value); }

        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }

        public bool ShowHeader { get => (bool)GetValue(ShowHeaderProperty); set => SetValue(ShowHeaderProperty, value); }

        public bool ShowFooter { get => (bool)GetValue(ShowFooterProperty); set => SetValue(ShowFooterProperty, value); }

        public bool ShowCloseButton { get => (bool)GetValue(ShowCloseButtonProperty); set => SetValue(ShowCloseButtonProperty, value); }

        public string AcceptButtonText { get => (string)GetValue(AcceptButtonTextProperty); set => SetValue(AcceptButtonTextProperty, value); }

        public ICommand AcceptCommand { get => (ICommand)GetValue(AcceptCommandProperty); set => SetValue(AcceptCommandProperty, value); }

        /// <summary>Builds what the popup shows; its BindingContext is the popup's.</summary>
        internal void Realize()
        {
            var layout = (SfPopupLayout)Parent;
            var frame = new StackLayout();
            if (ShowHeader)
            {
                var header = new StackLayout { Orientation = StackOrientation.Horizontal };
                header.Children.Add(new Label { Text = HeaderTitle });
                if (ShowCloseButton)
                {
                    header.Children.Add(FooterButton("X", layout.Dismiss));
                }
                frame.Children.Add(header);
            }
            var content = ContentTemplate?.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View;
            if (view != null)
            {
                if (view.Parent is Layout<View> previous)
                {
                    previous.Children.Remove(view);
                }
                frame.Children.Add(view);
            }
            if (ShowFooter)
            {
                var footer = new StackLayout { Orientation = StackOrientation.Horizontal };
                footer.Children.Add(FooterButton(AcceptButtonText, () =>
                {
                    var command = AcceptCommand;
                    if (command != null && command.CanExecute(null))
                    {
                        command.Execute(null);
                    }
                    layout.Dismiss();
                }));
                frame.Children.Add(footer);
            }
            Content = frame;
        }

        private static Button FooterButton(string text, Action action)
        {
            var button = new Button { Text = text };
            button.Clicked += (s, e) => action();
            return button;
        }
    }
}
