// Stands in for MvvmCross.Forms: MvxFormsApplication, the Mvx pages (MvxContentPage, MvxMasterDetailPage) that
// pass appearing/disappearing to their view model, the master-detail and modal presentation attributes, the
// Forms page presenter, and the framework part of a platform setup (what MvxFormsAndroidSetup registers).
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Forms.Presenters;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace MvvmCross.Forms.Core
{
    /// <summary>
    /// Empty in this stub; MvvmCross's MvxFormsApplication overrides OnStart, OnSleep and OnResume
    /// to raise its lifetime events.
    /// </summary>
    public class MvxFormsApplication : Application { }

    public static class MvxFormsSetup
    {
        /// <summary>Registers the framework's services as singletons: log provider, IMvxLog (the "App" log), JSON
        /// converter, main-thread dispatcher, the Forms page presenter (IMvxViewPresenter) and the navigation service.
        /// Call it on a fresh container (Mvx.Reset()), before the phone's services and MvxApp.</summary>
        public static void RegisterFramework()
        {
            // Only these framework services are registered; MvvmCross's platform setup also
            // registers the views container, the plugin manager and more.
            var ioc = Mvx.IoCProvider;
            var logProvider = new MvxConsoleLogProvider();
            ioc.RegisterSingleton<IMvxLogProvider>(logProvider);
            ioc.RegisterSingleton(logProvider.GetLogFor("App"));
            ioc.RegisterSingleton<IMvxJsonConverter>(new MvxJsonConverter());
            ioc.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(new MvxMainThreadAsyncDispatcher());
            ioc.RegisterSingleton<IMvxViewPresenter>(new MvxFormsPagePresenter());
            ioc.LazyConstructAndRegisterSingleton<IMvxNavigationService, MvxNavigationService>();
        }
    }
}

namespace MvvmCross.Forms.Views
{
    public class MvxContentPage : ContentPage
    {
        public IMvxViewModel ViewModel { get => BindingContext as IMvxViewModel; set => BindingContext = value; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel?.ViewAppearing();
            ViewModel?.ViewAppeared();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel?.ViewDisappearing();
            ViewModel?.ViewDisappeared();
        }
    }

    public class MvxMasterDetailPage : MasterDetailPage
    {
        public IMvxViewModel ViewModel { get => BindingContext as IMvxViewModel; set => BindingContext = value; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel?.ViewAppearing();
            ViewModel?.ViewAppeared();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel?.ViewDisappearing();
            ViewModel?.ViewDisappeared();
        }
    }
}

namespace MvvmCross.Forms.Presenters.Attributes
{
    public enum MasterDetailPosition { Root, Master, Detail }

    public class MvxMasterDetailPagePresentationAttribute : MvxBasePresentationAttribute
    {
        public MvxMasterDetailPagePresentationAttribute(MasterDetailPosition position = MasterDetailPosition.Detail) => Position = position;
        public MasterDetailPosition Position { get; }
        public bool WrapInNavigationPage { get; set; } = true;
    }

    public class MvxModalPresentationAttribute : MvxBasePresentationAttribute { }
}

namespace MvvmCross.Forms.Presenters
{
    /// <summary>Shows a view model as the page named after it (XxxViewModel: XxxPage, from the view model's
    /// assembly), placed as the page's presentation attribute says; a page without one goes to the detail.</summary>
    public class MvxFormsPagePresenter : IMvxViewPresenter
    {
        private readonly ConditionalWeakTable<IMvxViewModel, Page> _pages = new ConditionalWeakTable<IMvxViewModel, Page>();

        private static Application App => Application.Current ?? throw new InvalidOperationException("No Xamarin.Forms Application yet");

        private static MasterDetailPage MasterDetail => App.MainPage as MasterDetailPage
            ?? throw new InvalidOperationException("Master and Detail pages need a MasterDetailPage as MainPage");

        public async Task Show(IMvxViewModel viewModel)
        {
            // The page type is found by name in the view model's assembly at each show, whereas
            // MvvmCross looks it up in the views container filled at setup.
            var page = (Page)Mvx.IoCProvider.IoCConstruct(FindPageType(viewModel.GetType()));
            page.BindingContext = viewModel;
            _pages.Remove(viewModel);
            _pages.Add(viewModel, page);
            viewModel.ViewCreated();

            var attribute = page.GetType().GetCustomAttribute<MvxBasePresentationAttribute>(true);
            if (attribute is MvxModalPresentationAttribute)
            {
                await (App.MainPage ?? throw new InvalidOperationException("No MainPage to show a modal page over")).Navigation.PushModalAsync(page);
                return;
            }
            var masterDetail = attribute as MvxMasterDetailPagePresentationAttribute ?? new MvxMasterDetailPagePresentationAttribute();
            switch (masterDetail.Position)
            {
                case MasterDetailPosition.Root:
                    App.MainPage = page;
                    break;
                case MasterDetailPosition.Master:
                    MasterDetail.Master = page;
                    break;
                default:
                    var host = MasterDetail;
                    if (!masterDetail.WrapInNavigationPage) host.Detail = page;
                    else if (host.Detail is NavigationPage nav) await nav.PushAsync(page);
                    else host.Detail = new NavigationPage(page);
                    break;
            }
        }

        /// <summary>Takes the view model's page away: a modal page on top is popped, a detail page is popped (or
        /// removed if it is not on top). A root, master or detail root page stays. True if the page went.</summary>
        public async Task<bool> Close(IMvxViewModel viewModel)
        {
            if (viewModel == null || !_pages.TryGetValue(viewModel, out var page) || Application.Current?.MainPage == null)
                return false;
            var closed = false;
            var modals = App.MainPage.Navigation.ModalStack;
            if (modals.Contains(page))
            {
                if (modals.Last() == page)
                    closed = await App.MainPage.Navigation.PopModalAsync() == page;
                else MvxInternalLog.Instance.Warn("Close: {0} is not the top modal page", page.GetType().Name);
            }
            else if ((App.MainPage as MasterDetailPage)?.Detail is NavigationPage nav && nav.Navigation.NavigationStack.Contains(page)
                     && nav.RootPage != page)
            {
                if (nav.CurrentPage == page) await nav.PopAsync();
                else nav.Navigation.RemovePage(page);
                closed = true;
            }
            if (closed)
            {
                _pages.Remove(viewModel);
                viewModel.ViewDestroy(true);
            }
            return closed;
        }

        public async Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            // Only MvxPopToRootPresentationHint is handled; MvvmCross's presenter also acts on
            // other hints and on handlers added through AddPresentationHintHandler.
            if (!(hint is MvxPopToRootPresentationHint) || Application.Current?.MainPage == null)
                return false;
            while (App.MainPage.Navigation.ModalStack.Count > 0)
                await App.MainPage.Navigation.PopModalAsync();
            if ((App.MainPage as MasterDetailPage)?.Detail is NavigationPage nav)
                await nav.PopToRootAsync();
            return true;
        }

        private static Type FindPageType(Type viewModelType)
        {
            var name = viewModelType.Name;
            var tick = name.IndexOf('`');
            if (tick >= 0) name = name.Substring(0, tick);
            if (name.EndsWith("ViewModel")) name = name.Substring(0, name.Length - "ViewModel".Length);
            name += "Page";
            Type[] types;
            try { types = viewModelType.Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            return types.FirstOrDefault(t => t.Name == name && !t.IsAbstract && typeof(Page).IsAssignableFrom(t))
                ?? throw new InvalidOperationException($"No page {name} for {viewModelType.Name} in {viewModelType.Assembly.GetName().Name}");
        }
    }
}
