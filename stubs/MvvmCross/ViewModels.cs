// Stands in for MvvmCross.ViewModels: MvxNotifyPropertyChanged, MvxViewModel (with parameter and result),
// bundles, MvxNotifyTask, MvxApplication with its app start, and the [assembly: MvxNavigation] route attribute.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises PropertyChanged at once, on the caller's thread.</summary>
        public Task RaisePropertyChanged(string whichProperty)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(whichProperty));
            return Task.CompletedTask;
        }

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            if (!(body is MemberExpression member))
                throw new ArgumentException("Expected a property expression such as () => Name", nameof(property));
            return RaisePropertyChanged(member.Member.Name);
        }
    }

    public interface IMvxViewModel
    {
        void ViewCreated();
        void ViewAppearing();
        void ViewAppeared();
        void ViewDisappearing();
        void ViewDisappeared();
        void ViewDestroy(bool viewFinishing = true);
        void Start();
        void Prepare();
        Task Initialize();
    }

    public interface IMvxViewModel<TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void ViewCreated() { }
        public virtual void ViewAppearing() { }
        public virtual void ViewAppeared() { }
        public virtual void ViewDisappearing() { }
        public virtual void ViewDisappeared() { }
        public virtual void ViewDestroy(bool viewFinishing = true) { }
        public virtual void Start() { }
        public virtual void Prepare() { }
        public virtual Task Initialize() => Task.CompletedTask;

        protected virtual void InitFromBundle(IMvxBundle parameters) { }

        internal void CallInitFromBundle(IMvxBundle parameters) => InitFromBundle(parameters);
    }

    public abstract class MvxViewModel<TParameter> : MvxViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);
    }

    public abstract class MvxViewModel<TParameter, TResult> : MvxViewModel<TParameter>
    {
        /// <summary>Whoever waits for the result; the view model completes it (navigation here sets none).</summary>
        public TaskCompletionSource<object> CloseCompletionSource { get; set; }
    }

    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
    }

    public class MvxBundle : IMvxBundle
    {
        public MvxBundle(IDictionary<string, string> data = null) => Data = data ?? new Dictionary<string, string>();
        public IDictionary<string, string> Data { get; }
    }

    public sealed class MvxNotifyTask
    {
        private MvxNotifyTask(Task task) => TaskCompleted = Watch(task);

        /// <summary>Completes when the task does, whether it ran to completion, failed or was cancelled.</summary>
        public Task TaskCompleted { get; }

        /// <summary>Starts the action; an exception (thrown at once or later) is logged instead of thrown.</summary>
        public static MvxNotifyTask Create(Func<Task> asyncAction)
        {
            Task task;
            try { task = asyncAction() ?? Task.CompletedTask; }
            catch (Exception e) { task = Task.FromException(e); }
            return new MvxNotifyTask(task);
        }

        private static async Task Watch(Task task)
        {
            try { await task; }
            catch (OperationCanceledException) { }
            catch (Exception e) { MvxInternalLog.Instance.ErrorException("MvxNotifyTask: the task failed", e); }
        }
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
    }

    /// <summary>Opens the app on TViewModel; Start returns once it is shown.</summary>
    public class MvxAppStart<TViewModel> : IMvxAppStart where TViewModel : IMvxViewModel
    {
        public void Start(object hint = null)
            => Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<TViewModel>().GetAwaiter().GetResult();
    }

    public class MvxApplication
    {
        public virtual void Initialize() { }

        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
            => Mvx.IoCProvider.RegisterSingleton<IMvxAppStart>(new MvxAppStart<TViewModel>());
    }

    /// <summary>[assembly: MvxNavigation(typeof(SomeViewModel), @"regex")]: a url that the regex matches as a
    /// whole opens that view model; the regex's named groups become the bundle that reaches Init(...).</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class MvxNavigationAttribute : Attribute
    {
        public MvxNavigationAttribute(Type viewModelOrFacade, string uriRegex)
        {
            ViewModelOrFacade = viewModelOrFacade;
            UriRegex = uriRegex;
        }

        public Type ViewModelOrFacade { get; }
        public string UriRegex { get; }
    }
}
