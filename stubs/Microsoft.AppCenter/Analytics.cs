// Stands in for Microsoft.AppCenter.Analytics: an event becomes a line of appcenter.log.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var props = properties == null ? "" : " " + string.Join(";", properties.Select(p => p.Key + "=" + p.Value));
            AppCenter.Log("event " + name + props);
        }
    }
}
