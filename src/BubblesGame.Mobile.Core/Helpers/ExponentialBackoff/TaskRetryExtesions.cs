/*
 * Runs asynchronous operations through Polly policies that retry without limit on WebException or
 * HttpRequestException and trace each caught exception through the logger from the MvvmCross
 * container. The generic and non-generic entry points build a new policy per call. A separate
 * helper copies a task's outcome into a TaskCompletionSource.
 */
using MvvmCross;
using MvvmCross.Logging;
using Polly;
using System;
using System.Threading.Tasks;

namespace BubblesGame.Mobile.Core.Helpers
{
    public static class TaskRetryExtesions
    {
        private const int RetryTimeout = 10;
        /// <summary>
        /// Resolved when the class is first used, so the logger must already be registered in the
        /// container.
        /// </summary>
        static IMvxLog _mvxTrace = Mvx.IoCProvider.Resolve<IMvxLog>();
        static int[] _httpStatusCodesWorthRetrying = { 408, 502, 503, 504 }; // Request timeout, Bad gateway, Service unavailable, Gateway timeout

        /// <summary>
        /// The delay is the retry number in seconds, capped at RetryTimeout: retry 3 waits 3 s, and
        /// retry 12 waits 10 s. Other exception types pass through without a retry.
        /// </summary>
        static Polly.Policy GetRetryPolicy() =>
            Policy.Handle<System.Net.WebException>().Or<System.Net.Http.HttpRequestException>().WaitAndRetryForeverAsync(i => { return i > RetryTimeout ? TimeSpan.FromSeconds(RetryTimeout) : TimeSpan.FromSeconds(i); }, (exception, timeSpan) => { _mvxTrace.TraceException("TaskRetryExtesion", exception); });

        static Polly.Policy<T> GetRetryPolicy<T>() =>
            Policy<T>
            .Handle<System.Net.WebException>().Or<System.Net.Http.HttpRequestException>()
            .WaitAndRetryForeverAsync(i => { return i > RetryTimeout ? TimeSpan.FromSeconds(RetryTimeout) : TimeSpan.FromSeconds(i); }, (delegateResult, timeSpan) => { _mvxTrace.TraceException("TaskRetryExtesion", delegateResult.Exception); });

        public static Task<T> OperationWithBasicRetryAsync<T>(this Func<Task<T>> f)
        {
            var policy = GetRetryPolicy<T>();
            // The delegate is called again on every attempt, so it must start a new task each
            // time. While failures continue, the returned task does not complete.
            return policy.ExecuteAsync(f);
        }

        public static Task OperationWithBasicRetryAsync(this Func<Task> f)
        {
            var policy = GetRetryPolicy();
            return policy.ExecuteAsync(f);
        }

        public static void ContinueInComplitionSource<T>(this Task<T> task, TaskCompletionSource<T> tcs)
        {
            task.ContinueWith((c) =>
            {
                if (c.IsFaulted)
                {
                    // c.Exception is an AggregateException, so the source faults with that wrapper
                    // rather than the inner exception.
                    tcs.SetException(c.Exception);
                }
                else if (c.IsCanceled)
                {
                    tcs.SetCanceled();
                }
                else if (c.IsCompleted)
                {
                    tcs.SetResult(c.Result);
                }
            });
        }

        /// <summary>
        /// Gives a lambda a Func type so that the retry extension can be called on it.
        /// </summary>
        public static Func<T> ToFunc<T>(Func<T> f)
        {
            return f;
        }
    }
}
