// Stand-in for Acr.UserDialogs: prints alerts, toasts and loading; a confirm or a prompt waits for the
// next typed line (the console head hands it to Answer), or is answered cancel after EndOfInput.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null);
        void Alert(string message, string title = null, string okText = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null);
        void Toast(string message);
        void ShowLoading(string title);
        void HideLoading();
    }

    public class PromptResult
    {
        public bool Ok { get; set; }
        public string Value { get; set; }
    }

    public class UserDialogs : IUserDialogs
    {
        private static readonly object Gate = new object();
        private static readonly Queue<Action<string>> OpenQuestions = new Queue<Action<string>>();
        private static bool _endOfInput;

        public static IUserDialogs Instance { get; set; } = new UserDialogs();

        public static bool HasOpenQuestion
        {
            get
            {
                lock (Gate)
                {
                    return OpenQuestions.Count > 0;
                }
            }
        }

        // Gives a typed line to the open question, if any.
        public static bool Answer(string line)
        {
            Action<string> question;
            lock (Gate)
            {
                if (OpenQuestions.Count == 0)
                {
                    return false;
                }
                question = OpenQuestions.Dequeue();
            }
            question(line);
            return true;
        }

        // No input left: open and later questions are answered cancel (a null line).
        public static void EndOfInput()
        {
            Action<string>[] questions;
            lock (Gate)
            {
                _endOfInput = true;
                questions = OpenQuestions.ToArray();
                OpenQuestions.Clear();
            }
            foreach (var question in questions)
            {
                question(null);
            }
        }

        public static void Reset()
        {
            lock (Gate)
            {
                OpenQuestions.Clear();
                _endOfInput = false;
            }
        }

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            Alert(message, title, okText);
            return Task.CompletedTask;
        }

        /// <summary>
        /// This stub prints the alert and returns at once, whereas the library shows a dialog, and
        /// its AlertAsync finishes only when the user dismisses it.
        /// </summary>
        public void Alert(string message, string title = null, string okText = null) => Console.Out.WriteLine("[alert] " + WithTitle(title, message));

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            var ok = okText ?? "OK";
            Console.Out.WriteLine("[confirm] " + WithTitle(title, message) + " (" + ok + "/" + (cancelText ?? "Cancel") + ")");
            // A trimmed, case-insensitive match on the OK text, "y", "yes" or "ok" gives true. Any
            // other line, or null after EndOfInput, gives false, where the library reports the
            // button the user tapped.
            return Ask(line => line != null && new[] { ok, "y", "yes", "ok" }.Any(y => string.Equals(line.Trim(), y, StringComparison.OrdinalIgnoreCase)));
        }

        public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            Console.Out.WriteLine("[prompt] " + WithTitle(title, message));
            // Any typed line, even an empty one, counts as OK; only the null from EndOfInput
            // cancels.
            return Ask(line => new PromptResult { Ok = line != null, Value = line });
        }

        public void Toast(string message) => Console.Out.WriteLine("[toast] " + message);

        public void ShowLoading(string title) => Console.Out.WriteLine("[loading] " + title);

        public void HideLoading() => Console.Out.WriteLine("[loading done]");

        // No RunContinuationsAsynchronously: the caller goes on inside Answer.
        private static Task<T> Ask<T>(Func<string, T> answerOf)
        {
            var answer = new TaskCompletionSource<T>();
            Action<string> question = line => answer.TrySetResult(answerOf(line));
            lock (Gate)
            {
                if (!_endOfInput)
                {
                    OpenQuestions.Enqueue(question);
                    return answer.Task;
                }
            }
            question(null);
            return answer.Task;
        }

        private static string WithTitle(string title, string message) => string.IsNullOrEmpty(title) ? message : title + ": " + message;
    }
}
