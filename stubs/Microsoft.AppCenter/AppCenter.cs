// Stand-in for Microsoft.AppCenter (with Analytics and Crashes): Start and TrackEvent print what they get.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public enum LogLevel { Verbose, Debug, Info, Warn, Error, Assert, None }

    public static class AppCenter
    {
        public static LogLevel LogLevel { get; set; } = LogLevel.Assert;

        /// <summary>
        /// This stub ignores the app secret and sends nothing; it only prints the service names.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Console.Out.WriteLine("[appcenter] started: " + string.Join(", ", services.Select(s => s.Name)));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var values = properties?.Count > 0 ? " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}" : "";
            Console.Out.WriteLine("[analytics] " + name + values);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
    }
}
