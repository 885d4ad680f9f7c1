/*
 * Wraps HttpHelper to send form fields to a URL and return the response body as text. Most
 * overloads send the logged-in operatorid and sid from Config and an act value ahead of the
 * caller's fields, optionally attach one file under the field name "file", then call GetUrl.
 * Failures are not thrown: they come back as the literal strings "upload err" when the file could
 * not be attached or "connect err" when HttpHelper reports an error, with HttpHelper's message
 * logged. Callers must therefore check for these strings before parsing the result. The HttpGet
 * overloads leave out the session fields.
 */
using AppClient.Code.Common;
using System.Collections.Generic;

namespace AppClient.Code
{
    public class RequestCommon
    {
        /// <summary>
        /// Caller fields are added after the three fixed keys, with null values sent as empty
        /// strings. How a caller key that repeats operatorid, sid or act is resolved depends on
        /// HttpHelper.
        /// </summary>
        public static string HttpGetData(string url, string act, Dictionary<string, string> dicData = null)
        {
            string retresult = string.Empty;
            HttpHelper httphelper = new HttpHelper();
            httphelper.PostMode = 2;
            httphelper.AddPostKey("operatorid", Config.OperatorID.ToString());
            httphelper.AddPostKey("sid", Config.SID.ToString());
            httphelper.AddPostKey("act", act);
            if (dicData != null)
            {
                foreach (KeyValuePair<string, string> item in dicData)
                {
                    httphelper.AddPostKey(item.Key, item.Value == null ? string.Empty : item.Value);
                }
            }
            //////////////////////接收返回结果/////////////////////////////////
            retresult = httphelper.GetUrl(url);
            // Error is checked only after GetUrl. On error, any body that was returned is
            // discarded and replaced by "connect err".
            if (httphelper.Error)
            {
                retresult = "connect err";
                //写进日志
                LogHelper.Log("RequestCommon-HttpGetData:" + httphelper.ErrorMsg);
                return retresult;
            }
            return retresult;
        }

        /// <summary>
        /// Values are object-typed and sent through ToString(), which uses the current culture, so
        /// a long 42 is sent as "42". Null values are sent as empty strings.
        /// </summary>
        public static string HttpGetDataAdv(string url, string act, Dictionary<string, object> dicData = null)
        {
            string retresult = string.Empty;
            HttpHelper httphelper = new HttpHelper();
            httphelper.PostMode = 2;
            httphelper.AddPostKey("operatorid", Config.OperatorID.ToString());
            httphelper.AddPostKey("sid", Config.SID.ToString());
            httphelper.AddPostKey("act", act);
            if (dicData != null)
            {
                foreach (KeyValuePair<string, object> item in dicData)
                {
                    httphelper.AddPostKey(item.Key, item.Value == null ? string.Empty : item.Value.ToString());
                }
            }
            //////////////////////接收返回结果/////////////////////////////////
            retresult = httphelper.GetUrl(url);
            if (httphelper.Error)
            {
                retresult = "connect err";
                //写进日志
                LogHelper.Log("RequestCommon-HttpGetData:" + httphelper.ErrorMsg);
                return retresult;
            }
            return retresult;
        }
        /// <summary>
        /// Attaches the file at the given path before sending. If attaching fails, the method
        /// returns "upload err" without contacting the server. A null or empty path sends no file.
        /// Caller values are passed as they are, without the null-to-empty substitution used above.
        /// </summary>
        public static string HttpGetData(string url, string act, string uploadfile, Dictionary<string, string> dicData = null)
        {
            string retresult = string.Empty;
            HttpHelper httphelper = new HttpHelper();
            httphelper.PostMode = 2;
            httphelper.Timeout = 30;
            httphelper.AddPostKey("operatorid", Config.OperatorID.ToString());
            httphelper.AddPostKey("sid", Config.SID.ToString());
            httphelper.AddPostKey("act", act);
            if (dicData != null)
            {
                foreach (KeyValuePair<string, string> item in dicData)
                {
                    httphelper.AddPostKey(item.Key, item.Value);
                }
            }
            if (!string.IsNullOrEmpty(uploadfile) && !httphelper.AddPostFile("file", uploadfile))
            {
                retresult = "upload err";
                //写进日志
                LogHelper.Log("RequestCommon-HttpGetData:ErrorMsg=" + httphelper.ErrorMsg);
                return retresult;
            }
            //////////////////////接收返回结果/////////////////////////////////
            retresult = httphelper.GetUrl(url);
            if (httphelper.Error)
            {
                retresult = "connect err";
                //写进日志
                LogHelper.Log("RequestCommon-HttpGetData:" + httphelper.ErrorMsg);
                return retresult;
            }
            return retresult;
        }

        /// <summary>
        /// Uploads an in-memory byte array, with uploadfile passed to AddPostFile alongside the
        /// bytes. A null or empty array sends no file.
        /// </summary>
        public static string HttpGetData(string url, string act, byte[] lcFile, string uploadfile, Dictionary<string, string> dicData = null)
        {
            string retresult = string.Empty;
            HttpHelper httphelper = new HttpHelper();
            try
            {
                httphelper.PostMode = 2;
                httphelper.Timeout = 30;
                httphelper.AddPostKey("operatorid", Config.OperatorID.ToString());
                httphelper.AddPostKey("sid", Config.SID.ToString());
                httphelper.AddPostKey("act", act);
                if (dicData != null)
                {
                    foreach (KeyValuePair<string, string> item in dicData)
                    {
                        httphelper.AddPostKey(item.Key, item.Value);
                    }
                }
                // A failed attach returns "upload err" before any request is made. The finally
                // block still runs on that path.
                if (lcFile != null && lcFile.Length != 0 && !httphelper.AddPostFile("file", lcFile, uploadfile))
                {
                    retresult = "upload err";
                    //写进日志
                    LogHelper.Log("RequestCommon-HttpGetData:ErrorMsg=" + httphelper.ErrorMsg);
                    return retresult;
                }
                //////////////////////接收返回结果/////////////////////////////////
                retresult = httphelper.GetUrl(url);
                if (httphelper.Error)
                {
                    retresult = "connect err";
                    //写进日志
                    LogHelper.Log("RequestCommon-HttpGetData:" + httphelper.ErrorMsg);
                    return retresult;
                }
            }
            finally
            {
                // This finally block runs on every exit, including the early returns and any
                // exception, which is not caught here. It closes the response and aborts the
                // request, and it is the only overload that does so.
                if (httphelper.WebResponse != null)
                {
                    httphelper.WebResponse.Close();
                }
                if (httphelper.WebRequest != null)
                {
                    httphelper.WebRequest.Abort();
                }
            }
            return retresult;
        }



        /// <summary>
        /// Behaves like the file-path overload above, but dicData is required and the file path is
        /// an optional trailing argument.
        /// </summary>
        public static string HttpGetData(string url, string act, Dictionary<string, string> dicData, string uploadfile = "")
        {
            string retresult = string.Empty;
            HttpHelper httphelper = new HttpHelper();
            httphelper.PostMode = 2;
            httphelper.Timeout = 30;
            httphelper.AddPostKey("operatorid", Config.OperatorID.ToString());
            httphelper.AddPostKey("sid", Config.SID.ToString());
            httphelper.AddPostKey("act", act);
            if (dicData != null)
            {
                foreach (KeyValuePair<string, string> item in dicData)
                {
                    httphelper.AddPostKey(item.Key, item.Value);
                }
            }
            if (!string.IsNullOrEmpty(uploadfile) && !httphelper.AddPostFile("file", uploadfile))
            {
                retresult = "upload err";
                //写进日志
                LogHelper.Log("RequestCommon-HttpGetData:ErrorMsg=" + httphelper.ErrorMsg);
                return retresult;
            }
            //////////////////////接收返回结果/////////////////////////////////
            retresult = httphelper.GetUrl(url);
            if (httphelper.Error)
            {
                retresult = "connect err";
                //写进日志
                LogHelper.Log("RequestCommon-HttpGetData:" + httphelper.ErrorMsg);
                return retresult;
            }
            return retresult;
        }

        /// <summary>
        /// Sends act and the caller's fields but no operatorid or sid. Timeout is left at
        /// HttpHelper's value. Errors are logged under the HttpGet prefix.
        /// </summary>
        public static string HttpGet(string url, string act, Dictionary<string, string> dicData = null, string uploadfile = "")
        {
            string retresult = string.Empty;
            HttpHelper httphelper = new HttpHelper();
            httphelper.PostMode = 2;
            httphelper.AddPostKey("act", act);
            if (dicData != null)
            {
                foreach (KeyValuePair<string, string> item in dicData)
                {
                    httphelper.AddPostKey(item.Key, item.Value == null ? string.Empty : item.Value);
                }
            }
            if (!string.IsNullOrEmpty(uploadfile) && !httphelper.AddPostFile("file", uploadfile))
            {
                retresult = "upload err";
                //写进日志
                LogHelper.Log("RequestCommon-HttpGet:ErrorMsg=" + httphelper.ErrorMsg);
                return retresult;
            }
            //////////////////////接收返回结果/////////////////////////////////
            retresult = httphelper.GetUrl(url);
            if (httphelper.Error)
            {
                retresult = "connect err";
                //写进日志
                LogHelper.Log("RequestCommon-HttpGet:" + httphelper.ErrorMsg);
                return retresult;
            }
            return retresult;
        }

        /// <summary>
        /// Sends only the caller's fields, with neither act nor session fields added.
        /// </summary>
        public static string HttpGet(string url, Dictionary<string, string> dicData = null, string uploadfile = "")
        {
            string retresult = string.Empty;
            HttpHelper httphelper = new HttpHelper();
            httphelper.PostMode = 2;
            if (dicData != null)
            {
                foreach (KeyValuePair<string, string> item in dicData)
                {
                    httphelper.AddPostKey(item.Key, item.Value == null ? string.Empty : item.Value);
                }
            }
            if (!string.IsNullOrEmpty(uploadfile) && !httphelper.AddPostFile("file", uploadfile))
            {
                retresult = "upload err";
                //写进日志
                LogHelper.Log("RequestCommon-HttpGet:ErrorMsg=" + httphelper.ErrorMsg);
                return retresult;
            }
            //////////////////////接收返回结果/////////////////////////////////
            retresult = httphelper.GetUrl(url);
            if (httphelper.Error)
            {
                retresult = "connect err";
                //写进日志
                LogHelper.Log("RequestCommon-HttpGet:" + httphelper.ErrorMsg);
                return retresult;
            }
            return retresult;
        }
    }
}
