// Stands in for MvvmCross's IoC: the static Mvx.IoCProvider (MvvmCross.Mvx / IMvxIoCProvider / MvxIoCContainer),
// its resolve exception, and the MvvmCross.Plugin namespace that the core imports.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using MvvmCross.Exceptions;

namespace MvvmCross
{
    public static class Mvx
    {
        /// <summary>
        /// In this stub a container exists from the start, whereas MvvmCross leaves Mvx.IoCProvider
        /// null until setup initializes it.
        /// </summary>
        private static IMvxIoCProvider _ioc = new MvxIoCContainer();

        public static IMvxIoCProvider IoCProvider => Volatile.Read(ref _ioc);

        /// <summary>Starts over with an empty container (one app per process; tests call this between runs).</summary>
        public static void Reset() => Volatile.Write(ref _ioc, new MvxIoCContainer());
    }

    public interface IMvxIoCProvider
    {
        void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class;
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        bool CanResolve<T>() where T : class;
        bool CanResolve(Type type);
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
    }

    public class MvxIoCContainer : IMvxIoCProvider
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();
        [ThreadStatic] private static HashSet<Type> _constructing;

        private void Register(Type type, Func<object> factory)
        {
            lock (_lock) _factories[type] = factory;
        }

        /// <summary>Built on first resolve, once (a failed build is tried again next time).</summary>
        private void RegisterLazy(Type type, Func<object> factory)
        {
            object instance = null;
            var gate = new object();
            Register(type, () => { lock (gate) return instance ?? (instance = factory()); });
        }

        public void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class
            => Register(typeof(TInterface), constructor);

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
            => Register(typeof(TFrom), () => IoCConstruct(typeof(TTo)));

        public void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
        {
            if (instance == null) throw new ArgumentNullException(nameof(instance));
            Register(typeof(TInterface), () => instance);
        }

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => RegisterLazy(typeof(TInterface), () => IoCConstruct(typeof(TType)));

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            Func<object> factory;
            lock (_lock)
                if (!_factories.TryGetValue(type, out factory))
                    throw new MvxIoCResolveException($"Failed to resolve type {type.FullName}: nothing is registered for it");
            // The factory runs outside the lock: it may resolve other types, from any thread.
            return factory() ?? throw new MvxIoCResolveException($"The registration for {type.FullName} gave null");
        }

        public bool CanResolve<T>() where T : class => CanResolve(typeof(T));

        public bool CanResolve(Type type)
        {
            lock (_lock) return _factories.ContainsKey(type);
        }

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        /// <summary>Calls the public constructor with the most parameters that can all be supplied: registered
        /// types are resolved, unregistered concrete classes are constructed the same way, optional ones get their default.</summary>
        public object IoCConstruct(Type type)
        {
            var constructing = _constructing ?? (_constructing = new HashSet<Type>());
            if (!constructing.Add(type))
                throw new MvxIoCResolveException($"Circular dependency while constructing {type.FullName}");
            try
            {
                var ctor = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                    .OrderByDescending(c => c.GetParameters().Length)
                    .FirstOrDefault(c => c.GetParameters().All(CanSupply));
                if (ctor == null || type.IsAbstract)
                {
                    var missing = type.GetConstructors().SelectMany(c => c.GetParameters()).Where(p => !CanSupply(p))
                        .Select(p => p.ParameterType.FullName).Distinct();
                    throw new MvxIoCResolveException(
                        $"Failed to construct {type.FullName}: no public constructor whose parameters can be resolved (missing: {string.Join(", ", missing)})");
                }
                var args = ctor.GetParameters().Select(p =>
                    CanResolve(p.ParameterType) ? Resolve(p.ParameterType)
                    : IsConstructible(p.ParameterType) ? IoCConstruct(p.ParameterType)
                    : p.DefaultValue).ToArray();
                try { return ctor.Invoke(args); }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }
            finally { constructing.Remove(type); }
        }

        private bool CanSupply(ParameterInfo p)
            => CanResolve(p.ParameterType) || IsConstructible(p.ParameterType) || p.IsOptional;

        private static bool IsConstructible(Type t)
            => t.IsClass && !t.IsAbstract && t != typeof(string) && !typeof(Delegate).IsAssignableFrom(t)
               && !t.ContainsGenericParameters && t.GetConstructors().Length > 0;
    }
}

namespace MvvmCross.Exceptions
{
    public class MvxIoCResolveException : Exception
    {
        public MvxIoCResolveException(string message) : base(message) { }
    }
}

namespace MvvmCross.Plugin
{
    /// <summary>Nothing here uses plugins; the core only imports the namespace.</summary>
    public interface IMvxPlugin { }
}
