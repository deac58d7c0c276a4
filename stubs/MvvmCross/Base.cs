// Stands in for MvvmCross.Base: IMvxJsonConverter (here on Newtonsoft.Json, as MvvmCross's Json plugin) and
// IMvxMainThreadAsyncDispatcher (as MvvmCross.Forms, through Device.BeginInvokeOnMainThread: the action runs at once
// on the caller's thread, one at a time).
using System;
using System.Threading.Tasks;
using MvvmCross.Logging;
using Newtonsoft.Json;

namespace MvvmCross.Base
{
    public interface IMvxJsonConverter
    {
        string SerializeObject(object toSerialise);
        T DeserializeObject<T>(string inputText);
    }

    public class MvxJsonConverter : IMvxJsonConverter
    {
        public string SerializeObject(object toSerialise) => JsonConvert.SerializeObject(toSerialise);
        public T DeserializeObject<T>(string inputText) => JsonConvert.DeserializeObject<T>(inputText);
    }

    public interface IMvxMainThreadAsyncDispatcher
    {
        Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true);
    }

    public class MvxMainThreadAsyncDispatcher : IMvxMainThreadAsyncDispatcher
    {
        /// <summary>Runs the action now. A masked exception is logged; an unmasked one faults the returned task.</summary>
        public Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true)
        {
            try
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
                return Task.CompletedTask;
            }
            catch (Exception e) when (maskExceptions)
            {
                MvxInternalLog.Instance.ErrorException("Exception masked on the main thread", e);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }
    }
}
