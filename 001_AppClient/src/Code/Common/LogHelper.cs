using System;
using System.Diagnostics;
using System.IO;

namespace AppClient.Code.Common
{
    /// <summary>
    /// Writes one line per call to app.log under APPCLIENT_HOME (default ~/.appclient) and to the
    /// debug output. Logging never throws.
    /// </summary>
    public static class LogHelper
    {
        private static readonly object _Lock = new object();

        public static void Log(string msg)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg;
            Debug.WriteLine(line);
            try
            {
                string home = Environment.GetEnvironmentVariable("APPCLIENT_HOME");
                if (string.IsNullOrEmpty(home))
                    home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".appclient");
                lock (_Lock)
                {
                    Directory.CreateDirectory(home);
                    File.AppendAllText(Path.Combine(home, "app.log"), line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
