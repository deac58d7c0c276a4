// Stand-in for Xamarin.Forms: pages, the navigation and modal stacks, the master-detail page and the application.
// A page raises Appearing when it comes to show and Disappearing when it leaves; when shown it is laid out at the
// screen size that the host sets. All navigation completes at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task<Page> PopAsync();
        Task PopToRootAsync();
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
        void RemovePage(Page page);
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(FileImageSource), typeof(Page));

        private bool _isShown;

        public Page()
        {
            Navigation = new PageNavigation(this);
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public FileImageSource Icon { get => (FileImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public INavigation Navigation { get; }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        protected virtual bool OnBackButtonPressed() => false;

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        // The pages inside this one that show with it.
        internal virtual IEnumerable<Page> VisiblePages() => Enumerable.Empty<Page>();

        public void SendAppearing()
        {
            if (_isShown)
                return;
            _isShown = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            foreach (var page in VisiblePages().ToList())
                page.SendAppearing();
            if (Parent is Application)
                Layout(new Rectangle(0, 0, Device.ScreenSize.Width, Device.ScreenSize.Height));
        }

        public void SendDisappearing()
        {
            if (!_isShown)
                return;
            _isShown = false;
            foreach (var page in VisiblePages().ToList())
                page.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        // Shows a page that was put in place while this one shows.
        internal void ShowChild(Page page)
        {
            if (_isShown && page != null)
            {
                page.SendAppearing();
                page.Layout(Bounds);
            }
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        private View _content;
        public View Content { get => _content; set => SetContentChild(ref _content, value); }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null,
            propertyChanged: (b, o, n) =>
            {
                ((Element)b).RemoveLogicalChild((Element)o);
                ((Element)b).AddLogicalChild((Element)n);
            });
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);

        private readonly List<Page> _stack = new List<Page>();

        public NavigationPage()
        {
        }

        public NavigationPage(Page root)
        {
            PushAsync(root);
        }

        public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);
        public static void SetTitleView(BindableObject bindable, View value) => bindable.SetValue(TitleViewProperty, value);

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Page CurrentPage => _stack.LastOrDefault();
        public Page RootPage => _stack.FirstOrDefault();
        internal IReadOnlyList<Page> Stack => _stack.ToList();

        internal override IEnumerable<Page> VisiblePages() => _stack.Count > 0 ? new[] { CurrentPage } : Enumerable.Empty<Page>();

        /// <summary>
        /// A page that already has a parent is pushed here without any check, while Xamarin.Forms
        /// throws InvalidOperationException for it.
        /// </summary>
        public Task PushAsync(Page page)
        {
            CurrentPage?.SendDisappearing();
            _stack.Add(page);
            AddLogicalChild(page);
            ShowChild(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            if (_stack.Count < 2)
                return Task.FromResult<Page>(null);
            var page = CurrentPage;
            page.SendDisappearing();
            _stack.Remove(page);
            RemoveLogicalChild(page);
            ShowChild(CurrentPage);
            return Task.FromResult(page);
        }

        public async Task PopToRootAsync()
        {
            while (_stack.Count > 1)
                await PopAsync();
        }

        /// <summary>
        /// This stub does not reject a page that is not in the stack, and removing the root while
        /// it is the only page just makes PopAsync return null. Xamarin.Forms throws in both cases.
        /// </summary>
        internal void RemovePage(Page page)
        {
            if (page == CurrentPage)
            {
                PopAsync();
                return;
            }
            _stack.Remove(page);
            RemoveLogicalChild(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed())
                return true;
            if (_stack.Count > 1)
            {
                PopAsync();
                return true;
            }
            return false;
        }
    }

    public class MasterDetailPage : Page
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(MasterDetailPage), false,
            propertyChanged: (b, o, n) => ((MasterDetailPage)b).IsPresentedChanged?.Invoke(b, EventArgs.Empty));
        public static readonly BindableProperty IsGestureEnabledProperty = BindableProperty.Create(nameof(IsGestureEnabled), typeof(bool), typeof(MasterDetailPage), true);
        public static readonly BindableProperty MasterBehaviorProperty = BindableProperty.Create(nameof(MasterBehavior), typeof(MasterBehavior), typeof(MasterDetailPage));

        private Page _master;
        private Page _detail;

        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }
        public bool IsGestureEnabled { get => (bool)GetValue(IsGestureEnabledProperty); set => SetValue(IsGestureEnabledProperty, value); }
        public MasterBehavior MasterBehavior { get => (MasterBehavior)GetValue(MasterBehaviorProperty); set => SetValue(MasterBehaviorProperty, value); }
        public event EventHandler IsPresentedChanged;

        /// <summary>
        /// This stub accepts any Master, while Xamarin.Forms throws InvalidOperationException when
        /// the Master page has no Title.
        /// </summary>
        public Page Master
        {
            get => _master;
            set => Replace(ref _master, value);
        }

        public Page Detail
        {
            get => _detail;
            set => Replace(ref _detail, value);
        }

        private void Replace(ref Page field, Page value)
        {
            field?.SendDisappearing();
            SetContentChild(ref field, value);
            ShowChild(value);
        }

        internal override IEnumerable<Page> VisiblePages() => new[] { _master, _detail }.Where(p => p != null);

        protected override bool OnBackButtonPressed()
        {
            if (IsPresented)
            {
                IsPresented = false;
                return true;
            }
            return _detail != null && _detail.SendBackButtonPressed();
        }
    }

    internal sealed class PageNavigation : INavigation
    {
        private readonly Page _owner;

        public PageNavigation(Page owner) { _owner = owner; }

        private NavigationPage NavigationPage
        {
            get
            {
                for (Element e = _owner; e != null; e = e.Parent)
                {
                    if (e is NavigationPage navigationPage)
                        return navigationPage;
                }
                return null;
            }
        }

        public IReadOnlyList<Page> NavigationStack => NavigationPage?.Stack ?? new List<Page> { _owner };
        public IReadOnlyList<Page> ModalStack => Application.Current.ModalPages;
        /// <summary>
        /// Outside a NavigationPage no ancestor is found, so these three calls throw
        /// NullReferenceException here. Xamarin.Forms throws InvalidOperationException asking for a
        /// NavigationPage.
        /// </summary>
        public Task PushAsync(Page page) => NavigationPage.PushAsync(page);
        public Task<Page> PopAsync() => NavigationPage.PopAsync();
        public Task PopToRootAsync() => NavigationPage.PopToRootAsync();
        public Task PushModalAsync(Page page) => Application.Current.PushModal(page);
        public Task<Page> PopModalAsync() => Application.Current.PopModal();
        public void RemovePage(Page page) => NavigationPage?.RemovePage(page);
    }

    public interface IAppLinks
    {
        void RegisterLink(IAppLinkEntry appLink);
        void DeregisterLink(IAppLinkEntry appLink);
        void DeregisterLink(Uri appLinkUri);
    }

    public interface IAppLinkEntry
    {
        Uri AppLinkUri { get; set; }
        string Title { get; set; }
        string Description { get; set; }
        ImageSource Thumbnail { get; set; }
        IDictionary<string, string> KeyValues { get; }
    }

    public class AppLinkEntry : Element, IAppLinkEntry
    {
        public Uri AppLinkUri { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public ImageSource Thumbnail { get; set; }
        public IDictionary<string, string> KeyValues { get; } = new Dictionary<string, string>();
    }

    // The phone's app-link index: it keeps the links the app registers and prints what it does.
    internal sealed class AppLinks : IAppLinks
    {
        public readonly List<IAppLinkEntry> Entries = new List<IAppLinkEntry>();

        public void RegisterLink(IAppLinkEntry appLink)
        {
            Entries.Add(appLink);
            Console.WriteLine($"[applinks] registered {appLink.AppLinkUri} ({appLink.Title})");
        }

        public void DeregisterLink(IAppLinkEntry appLink) => DeregisterLink(appLink.AppLinkUri);

        public void DeregisterLink(Uri appLinkUri) => Entries.RemoveAll(e => e.AppLinkUri == appLinkUri);
    }

    public class Application : Element
    {
        private static Application _current;
        private readonly List<Page> _modalPages = new List<Page>();
        private readonly AppLinks _appLinks = new AppLinks();
        private ResourceDictionary _resources;
        private Page _mainPage;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get => _current; set => _current = value; }

        public IAppLinks AppLinks => _appLinks;

        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set => _resources = value;
        }

        internal ResourceDictionary ResourcesOrNull => _resources;

        public Page MainPage
        {
            get => _mainPage;
            // This stub accepts null, and setting the page that is already shown sends it
            // Disappearing and then Appearing again. Xamarin.Forms throws ArgumentNullException
            // for null and ignores a repeated page.
            set
            {
                _mainPage?.SendDisappearing();
                SetContentChild(ref _mainPage, value);
                value?.SendAppearing();
            }
        }

        public IReadOnlyList<Page> ModalPages => _modalPages.ToList();

        internal Task PushModal(Page page)
        {
            (_modalPages.LastOrDefault() ?? _mainPage)?.SendDisappearing();
            _modalPages.Add(page);
            AddLogicalChild(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        internal Task<Page> PopModal()
        {
            var page = _modalPages.LastOrDefault();
            if (page == null)
                return Task.FromResult<Page>(null);
            page.SendDisappearing();
            _modalPages.Remove(page);
            RemoveLogicalChild(page);
            (_modalPages.LastOrDefault() ?? _mainPage)?.SendAppearing();
            return Task.FromResult(page);
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnAppLinkRequestReceived(Uri uri)
        {
        }

        // What the platform calls: the app starts, comes back, or is handed an app link; the back button.
        public void SendStart() => OnStart();

        public void SendResume() => OnResume();

        public void SendOnAppLinkRequestReceived(Uri uri) => OnAppLinkRequestReceived(uri);

        public bool SendBackButtonPressed()
        {
            var modal = _modalPages.LastOrDefault();
            if (modal == null)
                return _mainPage != null && _mainPage.SendBackButtonPressed();
            if (!modal.SendBackButtonPressed())
                PopModal();
            return true;
        }
    }
}
