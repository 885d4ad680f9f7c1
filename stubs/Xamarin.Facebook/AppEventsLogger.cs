// Stands in for Xamarin.Facebook.AppEvents.AppEventsLogger. Nothing is sent anywhere: each logged
// event or purchase appends a line to facebook.log under APPCLIENT_HOME (default ~/.appclient).
using System;
using System.Globalization;
using System.IO;
using Java.Math;
using Java.Util;

namespace Xamarin.Facebook.AppEvents
{
    public class AppEventsLogger
    {
        static readonly object gate = new object();
        readonly string context;

        AppEventsLogger(object context)
        {
            this.context = context?.ToString() ?? "-";
        }

        // The context is whatever the caller's platform hands over as the application context.
        public static AppEventsLogger NewLogger(object context) => new AppEventsLogger(context);

        public void LogEvent(string eventName) => Log("event " + eventName);

        public void LogEvent(string eventName, double valueToSum) =>
            Log("event " + eventName + " " + valueToSum.ToString("R", CultureInfo.InvariantCulture));

        public void LogPurchase(BigDecimal purchaseAmount, Currency currency) =>
            Log("purchase " + purchaseAmount + " " + currency.CurrencyCode);

        void Log(string line)
        {
            var home = Environment.GetEnvironmentVariable("APPCLIENT_HOME");
            if (string.IsNullOrEmpty(home))
                home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".appclient");
            lock (gate)
            {
                Directory.CreateDirectory(home);
                File.AppendAllText(Path.Combine(home, "facebook.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + context + " " + line + Environment.NewLine);
            }
        }
    }
}
