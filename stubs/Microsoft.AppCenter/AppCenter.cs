// Stands in for Microsoft.AppCenter's AppCenter.Start. Nothing is sent anywhere: every call of the
// three App Center stand-ins appends a line to appcenter.log under APPCLIENT_HOME (default ~/.appclient).
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static readonly object gate = new object();

        // The secret is not logged; only the services that were started.
        public static void Start(string appSecret, params Type[] services)
        {
            Log("start " + string.Join(",", (services ?? new Type[0]).Select(s => s.Name)));
        }

        internal static void Log(string line)
        {
            var home = Environment.GetEnvironmentVariable("APPCLIENT_HOME");
            if (string.IsNullOrEmpty(home))
                home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".appclient");
            lock (gate)
            {
                Directory.CreateDirectory(home);
                File.AppendAllText(Path.Combine(home, "appcenter.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + line.Replace('\n', ' ').Replace('\r', ' ') + Environment.NewLine);
            }
        }
    }
}
