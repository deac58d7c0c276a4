// Stands in for MvvmCross.Navigation (IMvxNavigationService and its view-model lifecycle and url routes),
// MvvmCross.Presenters (IMvxViewPresenter, the base presentation attribute) and MvvmCross.Presenters.Hints.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task Navigate<TViewModel>() where TViewModel : IMvxViewModel;
        Task Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>;
        Task<bool> Navigate(string path);
        Task<bool> CanNavigate(string path);
        Task<bool> Close(IMvxViewModel viewModel);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }

    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly IMvxViewPresenter _presenter;

        public MvxNavigationService(IMvxViewPresenter presenter) => _presenter = presenter;

        public Task Navigate<TViewModel>() where TViewModel : IMvxViewModel
            => Show(Load(typeof(TViewModel), new MvxBundle(), vm => { }));

        public Task Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>
            => Show(Load(typeof(TViewModel), new MvxBundle(), vm => ((IMvxViewModel<TParameter>)vm).Prepare(param)));

        public async Task<bool> Navigate(string path)
        {
            if (!TryGetRoute(path, out var viewModelType, out var bundle))
            {
                MvxInternalLog.Instance.Warn("Navigate: no [assembly: MvxNavigation] route matches {0}", path);
                return false;
            }
            await Show(Load(viewModelType, bundle, vm => { }));
            return true;
        }

        public Task<bool> CanNavigate(string path) => Task.FromResult(TryGetRoute(path, out _, out _));

        public Task<bool> Close(IMvxViewModel viewModel) => _presenter.Close(viewModel);

        public Task<bool> ChangePresentation(MvxPresentationHint hint) => _presenter.ChangePresentation(hint);

        /// <summary>Construct, Init(...) from the bundle and InitFromBundle, Start, Prepare, Prepare(parameter),
        /// then Initialize in the background (a failure is logged).</summary>
        private static (IMvxViewModel, MvxNotifyTask) Load(Type viewModelType, IMvxBundle bundle, Action<IMvxViewModel> prepareParameter)
        {
            var viewModel = (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(viewModelType);
            CallInitMethods(viewModel, bundle);
            (viewModel as MvxViewModel)?.CallInitFromBundle(bundle);
            viewModel.Start();
            viewModel.Prepare();
            prepareParameter(viewModel);
            return (viewModel, MvxNotifyTask.Create(viewModel.Initialize));
        }

        private async Task Show((IMvxViewModel viewModel, MvxNotifyTask initialize) loaded)
        {
            await _presenter.Show(loaded.viewModel);
            await loaded.initialize.TaskCompleted;
        }

        /// <summary>Calls each public Init method whose parameters are all named in the bundle, values converted from text.</summary>
        private static void CallInitMethods(IMvxViewModel viewModel, IMvxBundle bundle)
        {
            var inits = viewModel.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == "Init" && !m.IsGenericMethodDefinition);
            foreach (var init in inits)
            {
                var parameters = init.GetParameters();
                if (!parameters.All(p => bundle.Data.ContainsKey(p.Name))) continue;
                object[] args;
                try { args = parameters.Select(p => ConvertText(bundle.Data[p.Name], p.ParameterType)).ToArray(); }
                catch (Exception e)
                {
                    MvxInternalLog.Instance.Warn("Init of {0}: a bundle value does not fit ({1})", viewModel.GetType().Name, e.Message);
                    continue;
                }
                try { init.Invoke(viewModel, args); }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        private static object ConvertText(string text, Type type)
        {
            if (type == typeof(string) || type == typeof(object)) return text;
            var target = Nullable.GetUnderlyingType(type);
            if (target != null && string.IsNullOrEmpty(text)) return null;
            target = target ?? type;
            if (target.IsEnum) return Enum.Parse(target, text, true);
            return Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
        }

        /// <summary>The first [assembly: MvxNavigation] route, over the loaded assemblies, whose regex matches the whole path.</summary>
        private static bool TryGetRoute(string path, out Type viewModelType, out IMvxBundle bundle)
        {
            viewModelType = null;
            bundle = null;
            if (path == null) return false;
            foreach (var route in Routes())
            {
                var regex = new Regex($"^(?:{route.UriRegex})$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline);
                var match = regex.Match(path);
                if (!match.Success) continue;
                var data = new Dictionary<string, string>();
                foreach (var name in regex.GetGroupNames().Where(n => !int.TryParse(n, out _)))
                    if (match.Groups[name].Success) data[name] = match.Groups[name].Value;
                viewModelType = route.ViewModelOrFacade;
                bundle = new MvxBundle(data);
                return true;
            }
            return false;
        }

        private static IEnumerable<MvxNavigationAttribute> Routes()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic) continue;
                MvxNavigationAttribute[] routes;
                try { routes = assembly.GetCustomAttributes<MvxNavigationAttribute>().ToArray(); }
                catch (Exception) { continue; }
                foreach (var route in routes) yield return route;
            }
        }
    }
}

namespace MvvmCross.Presenters
{
    /// <summary>Shows a loaded view model's view, closes it, and applies presentation hints.</summary>
    public interface IMvxViewPresenter
    {
        /// <summary>
        /// In this stub the presenter takes the view model that is already loaded, whereas
        /// MvvmCross's presenter gets a view-model request.
        /// </summary>
        Task Show(IMvxViewModel viewModel);
        Task<bool> Close(IMvxViewModel viewModel);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }
}

namespace MvvmCross.Presenters.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public abstract class MvxBasePresentationAttribute : Attribute { }
}

namespace MvvmCross.Presenters.Hints
{
    public abstract class MvxPresentationHint { }

    public class MvxPopToRootPresentationHint : MvxPresentationHint
    {
        public MvxPopToRootPresentationHint(bool animated = true) => Animated = animated;
        public bool Animated { get; }
    }
}
