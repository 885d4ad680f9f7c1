using System;
using System.Net.Http;

namespace AppClient.Code.Common
{
    public static class DownLoadFile
    {
        private static readonly HttpClient _Client = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// The bytes at url, or null when it cannot be fetched (the failure is logged).
        /// </summary>
        public static byte[] DownloadFile(string url)
        {
            try
            {
                return _Client.GetByteArrayAsync(url).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                LogHelper.Log("DownLoadFile-DownloadFile:" + url + " " + ex.Message);
                return null;
            }
        }
    }
}
