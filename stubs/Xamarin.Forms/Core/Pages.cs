// Stand-in for Xamarin.Forms.Core pages and navigation (Page, ContentPage, NavigationPage, INavigation) and Application (MainPage, Resources, Properties, lifecycle).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));
        private readonly OwnedCollection<ToolbarItem> _toolbarItems;

        public Page()
        {
            _toolbarItems = new OwnedCollection<ToolbarItem>(OnChildAdded, OnChildRemoved);
        }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public IList<ToolbarItem> ToolbarItems => _toolbarItems;

        /// <summary>True between SendAppearing and SendDisappearing.</summary>
        public bool IsShown { get; private set; }

        internal override IEnumerable<Element> OtherChildren => _toolbarItems.Concat(One(NavigationPage.GetTitleView(this)));
        internal virtual Page CurrentChildPage => null;

        /// <summary>The platform shows the page: gives it the screen size, then OnAppearing/Appearing (and its current child page's).</summary>
        public void SendAppearing()
        {
            if (IsShown)
            {
                return;
            }
            IsShown = true;
            if (Width <= 0)
            {
                SetBounds(new Rectangle(0, 0, Application.ScreenSize.Width, Application.ScreenSize.Height));
            }
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            CurrentChildPage?.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!IsShown)
            {
                return;
            }
            IsShown = false;
            CurrentChildPage?.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The hardware back button: true when the page (or its navigation) handled it.</summary>
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        protected virtual bool OnBackButtonPressed() => false;
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => ((Element)b).Swap((Element)o, (Element)n));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public override IReadOnlyList<Element> LogicalChildren => One(Content);
    }

    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }

        IReadOnlyList<Page> NavigationStack { get; }

        Task<Page> PopAsync(bool animated = true);

        Task<Page> PopModalAsync(bool animated = true);

        Task PopToRootAsync(bool animated = true);

        Task PushAsync(Page page, bool animated = true);

        Task PushModalAsync(Page page, bool animated = true);
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null,
            propertyChanged: (b, o, n) =>
            {
                if (o is Element old && old.Parent == b)
                {
                    old.Parent = null;
                }
                if (n is Element view)
                {
                    view.Parent = (Element)b;
                }
            });

        private readonly List<Page> _stack = new List<Page>();

        public NavigationPage()
        {
        }

        public NavigationPage(Page root)
        {
            PushAsync(root);
        }

        public Page CurrentPage => _stack.LastOrDefault();
        public IReadOnlyList<Page> Stack => _stack;
        public override IReadOnlyList<Element> LogicalChildren => _stack;
        internal override Page CurrentChildPage => CurrentPage;

        public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);

        public Task PushAsync(Page page, bool animated = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            if (_stack.Contains(page) || page.Parent is NavigationPage)
            {
                throw new InvalidOperationException("Page must not already belong to a NavigationPage");
            }
            var previous = CurrentPage;
            _stack.Add(page);
            OnChildAdded(page);
            OnPropertyChanged(nameof(CurrentPage));
            if (IsShown)
            {
                previous?.SendDisappearing();
                page.SendAppearing();
            }
            // The returned task is already complete and animated is ignored. In Xamarin.Forms, the
            // task finishes only after the platform has carried out the push.
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync(bool animated = true)
        {
            if (_stack.Count <= 1)
            {
                return Task.FromResult<Page>(null);
            }
            var page = CurrentPage;
            _stack.RemoveAt(_stack.Count - 1);
            OnPropertyChanged(nameof(CurrentPage));
            if (IsShown)
            {
                page.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            OnChildRemoved(page);
            return Task.FromResult(page);
        }

        public Task PopToRootAsync(bool animated = true)
        {
            if (_stack.Count <= 1)
            {
                return Task.CompletedTask;
            }
            var top = CurrentPage;
            var removed = _stack.Skip(1).ToList();
            _stack.RemoveRange(1, _stack.Count - 1);
            OnPropertyChanged(nameof(CurrentPage));
            if (IsShown)
            {
                top.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            foreach (var page in removed)
            {
                OnChildRemoved(page);
            }
            return Task.CompletedTask;
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed())
            {
                return true;
            }
            if (_stack.Count > 1)
            {
                PopAsync();
                return true;
            }
            return false;
        }
    }

    /// <summary>An element's Navigation: its nearest NavigationPage for the stack, the Application for modal pages.</summary>
    internal sealed class NavigationProxy : INavigation
    {
        private readonly Element _owner;

        public NavigationProxy(Element owner)
        {
            _owner = owner;
        }

        public IReadOnlyList<Page> ModalStack => Application.Current?.ModalStack ?? new Page[0];
        public IReadOnlyList<Page> NavigationStack => FindNavigationPage()?.Stack ?? new Page[0];

        public Task<Page> PopAsync(bool animated = true) => Required().PopAsync(animated);

        public Task<Page> PopModalAsync(bool animated = true) => App().PopModalAsync();

        public Task PopToRootAsync(bool animated = true) => Required().PopToRootAsync(animated);

        public Task PushAsync(Page page, bool animated = true) => Required().PushAsync(page, animated);

        /// <summary>
        /// The animated flag is dropped before reaching Application.PushModalAsync, so modal pages
        /// never animate in this stub.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated = true) => App().PushModalAsync(page);

        private NavigationPage FindNavigationPage()
        {
            for (var element = _owner; element != null; element = element.Parent)
            {
                if (element is NavigationPage navigationPage)
                {
                    return navigationPage;
                }
            }
            return null;
        }

        private NavigationPage Required() => FindNavigationPage() ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

        private static Application App() => Application.Current ?? throw new InvalidOperationException("No Application");
    }

    public class Application : Element, IResourcesProvider
    {
        private readonly List<Page> _modalStack = new List<Page>();
        private Page _mainPage;
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        private bool _started;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }

        /// <summary>The size pages are given when shown (the console has no screen); the host may change it.</summary>
        public static Size ScreenSize { get; set; } = new Size(1080, 1920);

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                // A null page is accepted here and simply clears MainPage, unlike Xamarin.Forms,
                // which throws ArgumentNullException.
                if (_mainPage == value)
                {
                    return;
                }
                while (_modalStack.Count > 0)
                {
                    var modal = _modalStack[_modalStack.Count - 1];
                    _modalStack.RemoveAt(_modalStack.Count - 1);
                    modal.SendDisappearing();
                    OnChildRemoved(modal);
                }
                var old = _mainPage;
                old?.SendDisappearing();
                _mainPage = value;
                if (old != null)
                {
                    OnChildRemoved(old);
                }
                if (value != null)
                {
                    OnChildAdded(value);
                    value.SetBounds(new Rectangle(0, 0, ScreenSize.Width, ScreenSize.Height));
                    if (_started)
                    {
                        value.SendAppearing();
                    }
                }
                OnPropertyChanged();
            }
        }

        public IReadOnlyList<Page> ModalStack => _modalStack;
        public override IReadOnlyList<Element> LogicalChildren => One(_mainPage).Concat(_modalStack).ToList();
        public bool IsResourcesCreated => HasOwnResources;

        public ResourceDictionary Resources
        {
            get => OwnResources;
            set => OwnResources = value;
        }

        /// <summary>
        /// In this stub, Properties is only an in-memory dictionary, so nothing is saved or loaded.
        /// Xamarin.Forms persists Properties across launches.
        /// </summary>
        public IDictionary<string, object> Properties => _properties;

        /// <summary>The page the user sees: the top modal page, else MainPage, down through NavigationPages to their current page.</summary>
        public Page VisiblePage
        {
            get
            {
                var page = _modalStack.Count > 0 ? _modalStack[_modalStack.Count - 1] : _mainPage;
                while (page?.CurrentChildPage != null)
                {
                    page = page.CurrentChildPage;
                }
                return page;
            }
        }

        public Task PushModalAsync(Page page)
        {
            var previous = VisiblePage;
            _modalStack.Add(page);
            OnChildAdded(page);
            if (_started)
            {
                previous?.SendDisappearing();
                page.SendAppearing();
            }
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync()
        {
            if (_modalStack.Count == 0)
            {
                throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            }
            var page = _modalStack[_modalStack.Count - 1];
            _modalStack.RemoveAt(_modalStack.Count - 1);
            if (_started)
            {
                page.SendDisappearing();
                (_modalStack.LastOrDefault() ?? _mainPage)?.SendAppearing();
            }
            OnChildRemoved(page);
            return Task.FromResult(page);
        }

        /// <summary>The platform started the app: OnStart, then MainPage appears.</summary>
        public void SendStart()
        {
            OnStart();
            _started = true;
            (_modalStack.LastOrDefault() ?? _mainPage)?.SendAppearing();
        }

        /// <summary>The hardware back button: the top modal page or MainPage handles it; an unhandled modal page is closed. False: leave the app.</summary>
        public bool SendBackButtonPressed()
        {
            if (_modalStack.Count > 0)
            {
                if (!_modalStack[_modalStack.Count - 1].SendBackButtonPressed())
                {
                    PopModalAsync();
                }
                return true;
            }
            return _mainPage != null && _mainPage.SendBackButtonPressed();
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }
    }
}
