// Stands in for MvvmCross.Logging: IMvxLog, IMvxLogProvider, the log-level enum, the extension methods the core
// calls (ErrorException, TraceException), and a console log that prints "[mvx] Level: message".
using System;

namespace MvvmCross.Logging
{
    public enum MvxLogLevel { Trace, Debug, Info, Warn, Error, Fatal }

    public interface IMvxLog
    {
        bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters);
    }

    public interface IMvxLogProvider
    {
        IMvxLog GetLogFor<T>();
        IMvxLog GetLogFor(string name);
    }

    public static class MvxLogExtensions
    {
        public static void ErrorException(this IMvxLog log, string message, Exception exception, params object[] formatParams)
            => log.Log(MvxLogLevel.Error, () => message, exception, formatParams);

        public static void TraceException(this IMvxLog log, string message, Exception exception, params object[] formatParams)
            => log.Log(MvxLogLevel.Trace, () => message, exception, formatParams);

        public static void Warn(this IMvxLog log, string message, params object[] formatParams)
            => log.Log(MvxLogLevel.Warn, () => message, null, formatParams);
    }

    public class MvxConsoleLogProvider : IMvxLogProvider
    {
        private static readonly IMvxLog Console = new MvxConsoleLog();
        public IMvxLog GetLogFor<T>() => Console;
        public IMvxLog GetLogFor(string name) => Console;
    }

    /// <summary>The log the stand-ins themselves write to: the registered IMvxLog, else the console.</summary>
    internal static class MvxInternalLog
    {
        public static IMvxLog Instance => Mvx.IoCProvider.CanResolve<IMvxLog>()
            ? Mvx.IoCProvider.Resolve<IMvxLog>() : new MvxConsoleLog();
    }

    /// <summary>Writes each entry to Console.Out as it is when the entry is logged (tests redirect it).</summary>
    public class MvxConsoleLog : IMvxLog
    {
        public bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters)
        {
            if (messageFunc == null && exception == null) return true;
            var message = messageFunc?.Invoke() ?? "";
            if (formatParameters != null && formatParameters.Length > 0)
                message = string.Format(message, formatParameters);
            if (exception != null)
                message += $" ({exception.GetType().Name}: {exception.Message})";
            Console.Out.WriteLine($"[mvx] {logLevel}: {message}");
            return true;
        }
    }
}
