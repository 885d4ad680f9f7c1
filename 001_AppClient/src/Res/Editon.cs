using System;

namespace AppClient.Res
{
    /// <summary>
    /// Edition settings: the DS (dispatch) server's base address, ending in "/". The setting
    /// APPCLIENT_DS_URL points it elsewhere (a "/" is added when missing).
    /// </summary>
    public static class Editon
    {
        public static string DSServer
        {
            get
            {
                string url = Environment.GetEnvironmentVariable("APPCLIENT_DS_URL");
                if (string.IsNullOrWhiteSpace(url)) return "https://localhost:7801/";
                url = url.Trim();
                return url.EndsWith("/") ? url : url + "/";
            }
        }
    }
}
