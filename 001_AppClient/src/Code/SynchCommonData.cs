/*
 * Pulls shared data from the server in the background and offers direct fetch methods for other
 * data. A timer callback compares each category's last-sync time with its own interval and, for
 * each one that is due, starts a background thread. Each thread checks the Stop flag, stamps its
 * time and then downloads. StopSyn sets the flag, disposes the timer and resets every timestamp.
 * The fetch methods for sessions, messages, tracks, a single session and cloud tasks post form
 * parameters through RequestCommon.HttpGetData. They read a JSON envelope with IsError, Msg and
 * Data, log errors and return null when nothing was parsed.
 */
using AppClient.Code.Common;
using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using AppClient.Code.Models;
using Acr.Settings;

namespace AppClient.Code
{
    /// <summary>
    /// 从服务端同步公共数据到客户端的类
    /// </summary>
    public class SynchCommonData
    {
        /// <summary>
        /// Every timestamp starts at DateTime.MinValue, so the first tick finds all five categories
        /// due. The timestamps are shared between the timer callback and the worker threads.
        /// </summary>
        private static DateTime DictionaryLastSynTime = DateTime.MinValue;
        private static DateTime ReplyLastSynTime = DateTime.MinValue;
        private static DateTime KnowledgeLastSynTime = DateTime.MinValue;
        private static DateTime CRMLastSynTime = DateTime.MinValue;
        private static DateTime WorkOrderSynTime = DateTime.MinValue;
        /// <summary>
        /// Each worker thread reads this flag first and returns at once when it is true.
        /// </summary>
        private static bool Stop = false;
        /// <summary>
        /// 时间间隔多久与服务器通信一次
        /// </summary>
        private const int TIMER_PERIOD = 3000;
        //Timer对象
        private static System.Threading.Timer _SynTimer = null;
        /// <summary>
        /// Timer callback with one check per category. Example: if CRMLastSynTime is 10:00, a tick
        /// at 10:03 skips CRM and a tick at 10:04:01 starts SynchCRM. The timestamp is written
        /// inside the worker thread, not here.
        /// </summary>
        private static void SynTimer_Tick(object state)
        {
            try
            {
                // The intervals are 24 hours for replies, 10 minutes for the dictionary, 6 for
                // knowledge, 4 for CRM and 2 for work orders.
                if (ReplyLastSynTime.AddHours(24) < DateTime.Now)
                {
                    SynchReply();
                }
                if (DictionaryLastSynTime.AddMinutes(10) < DateTime.Now)
                {
                    SynchDictionary();
                }
                if (KnowledgeLastSynTime.AddMinutes(6) < DateTime.Now)
                {
                    SynchKnowledge();
                }
                if (CRMLastSynTime.AddMinutes(4) < DateTime.Now)
                {
                    SynchCRM();
                }
                if (WorkOrderSynTime.AddMinutes(2) < DateTime.Now)
                {
                    SynchWorkOrder();
                }
            }
            catch (Exception ex)
            {
                // Only errors raised while checking or starting threads reach this point. Failures
                // inside the threads are caught by the threads themselves.
                LogHelper.Log("SynchCommonData-SynTimer_Tick:" + ex.ToString());
            }
        }
        public static void StartSyn()
        {
        }
        /// <summary>
        /// 停止与服务端的公共数据的同步服务
        /// </summary>
        public static void StopSyn()
        {
            // The flag is set first, so a thread that has started but not yet checked Stop returns
            // without downloading.
            Stop = true;
            if (_SynTimer != null)
            {
                // The timer is disposed only if one was created.
                _SynTimer.Dispose();
            }
            // Resetting to MinValue makes every category due again at the next due check.
            DictionaryLastSynTime = DateTime.MinValue;
            ReplyLastSynTime = DateTime.MinValue;
            KnowledgeLastSynTime = DateTime.MinValue;
            CRMLastSynTime = DateTime.MinValue;
            WorkOrderSynTime = DateTime.MinValue;
        }
        /// <summary>
        /// 从服务端获取词典数据并保存到本地数据库
        /// </summary>
        public static void SynchDictionary()
        {
            //下载数据
            Thread th = new Thread(SynchDictionaryThread);
            // A background thread does not keep the process alive when the application exits.
            th.IsBackground = true;
            th.Start();
        }
        /// <summary>
        /// 下载服务端所有词典数据
        /// </summary>
        /// <returns></returns>
        public static List<DictionaryItem> DownLoadDictionaryData(int maxcount)
        {
            List<DictionaryItem> list = null;
            return list;
        }
        /// <summary>
        /// 获取词典数据
        /// </summary>
        private static void SynchDictionaryThread()
        {
            try
            {
                if (Stop)
                {
                    return;
                }
                // The time is stamped before the download. A failed download therefore still
                // counts as a sync, and the next attempt waits a full 10 minutes.
                DictionaryLastSynTime = DateTime.Now;
                // This is the maxcount value passed to DownLoadDictionaryData.
                int maxcount = 800;
                List<DictionaryItem> retlit = DownLoadDictionaryData(maxcount);
            }
            catch (ThreadAbortException)
            {
                //正常中止线程不记录日志
            }
            catch (Exception ex)
            {
                LogHelper.Log("SynchCommonData-SynchDictionaryThread:" + ex.ToString());
            }
        }
        public static void SynchReply()
        {
            //下载数据
            Thread th = new Thread(SynchReplyThread);
            th.IsBackground = true;
            th.Start();
        }
        private static void SynchReplyThread()
        {
            try
            {
                if (Stop)
                {
                    return;
                }
                // This is stamped before SynchReplyData runs, so even a failed reply sync is not
                // retried for 24 hours.
                ReplyLastSynTime = DateTime.Now;
                SynchReplyData();
            }
            catch (ThreadAbortException)
            {
                //正常中止线程不记录日志
            }
            catch (Exception ex)
            {
                LogHelper.Log("SynchCommonData-SynchDictionaryThread:" + ex.ToString());
            }
        }
        /// <summary>
        /// 同步回复数据
        /// </summary>
        public static ReplyContent SynchReplyData()
        {
            // The result stays null if the connection fails, the server reports IsError, or an
            // exception occurs before the first Data is parsed.
            ReplyContent list = null;
            try
            {
                Dictionary<string, string> ps = new Dictionary<string, string>();
                // The tick parameters are sent as 0 in both requests; only ownerid differs between
                // them.
                long maxtypeticks = 0;
                long maxticks = 0;
                // An ownerid of "0" fetches the list that the operator's own replies are later
                // added to.
                ps.Add("ownerid", "0");
                ps.Add("maxtypeticks", maxtypeticks.ToString());
                ps.Add("maxticks", maxticks.ToString());
                // The _t value changes with each call, so no two request URLs are the same.
                string url = Config.ServerURL + "API/Client/reply.ashx?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
                string ret = RequestCommon.HttpGetData(url, "synchreply", ps);
                // The literal "connect err" is treated as a failed connection; any other text is
                // parsed as JSON.
                if (string.Compare("connect err", ret) != 0)
                {
                    JObject json = JsonConvert.DeserializeObject(ret) as JObject;
                    // When IsError is true, the Msg text is logged and the method returns null.
                    if (CheckData.Check_Bool(json["IsError"]))
                    {
                        LogHelper.Log("SynchCommonData-SynchReply:Msg=" + CheckData.Check_String(json["Msg"]));
                    }
                    else
                    {
                        // This shared list becomes the return value even if the second request
                        // fails.
                        list = JsonConvert.DeserializeObject<ReplyContent>(json["Data"].ToString());
                        //再下载专属回复信息
                        ps.Clear();
                        maxtypeticks = 0;
                        maxticks = 0;
                        // The second request asks for the current operator's own replies. On
                        // success its lists are added to the shared ones, so the method returns
                        // both.
                        ps.Add("ownerid", Config.OperatorID.ToString());
                        ps.Add("maxtypeticks", maxtypeticks.ToString());
                        ps.Add("maxticks", maxticks.ToString());
                        url = Config.ServerURL + "API/Client/reply.ashx?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
                        ret = RequestCommon.HttpGetData(url, "synchreply", ps);
                        if (string.Compare("connect err", ret) != 0)
                        {
                            json = JsonConvert.DeserializeObject(ret) as JObject;
                            // Unlike the first response, this one is also checked for null JSON,
                            // and the raw text is logged in that case.
                            if (json == null || CheckData.Check_Bool(json["IsError"]))
                            {
                                LogHelper.Log("SynchCommonData-SynchReply:" + (json == null ? "ret="+ret : "Msg=" + CheckData.Check_String(json["Msg"])));
                            }
                            else
                            {
                                ReplyContent own = JsonConvert.DeserializeObject<ReplyContent>(json["Data"].ToString());
                                // The operator's own entries are appended to the shared lists.
                                // Example: 5 shared reply types plus 2 own types give 7 in the
                                // result.
                                list.ReplyTypeList.AddRange(own.ReplyTypeList);
                                list.ReplyItemList.AddRange(own.ReplyItemList);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Because the exception is caught here, the method still returns whatever list
                // held, which may be only the shared part.
                LogHelper.Log("SynchCommonData-SynchReply:" + ex.ToString());
            }
            return list;
        }
        public static void SynchKnowledge()
        {
            //下载数据
            Thread th = new Thread(SynchKnowledgeThread);
            th.IsBackground = true;
            th.Start();
        }
        /// <summary>
        /// 下载知识库列表
        /// </summary>
        /// <param name="maxcount"></param>
        public static KnowledgeContent DownLoadKnowledgeData(int maxcount)
        {
            KnowledgeContent kns = null;
            return kns;
        }
        private static void SynchKnowledgeThread()
        {
            // The local variable is only assigned inside the try block.
            KnowledgeContent retlit = null;
            try
            {
                if (Stop)
                {
                    return;
                }
                // The time is stamped before the download, as in the other worker threads.
                KnowledgeLastSynTime = DateTime.Now;
                // This is the maxcount value passed to DownLoadKnowledgeData.
                int maxcount = 1000;
                retlit = DownLoadKnowledgeData(maxcount);
            }
            catch (ThreadAbortException)
            {}
            catch (Exception ex)
            {
                LogHelper.Log("SynchCommonData-SynchKnowledgeThread:" + ex.ToString());
            }
        }
        /// <summary>
        /// 完善用户未填信息的线程
        /// </summary>
        public static void SynchCRM()
        {
            //下载数据
            Thread th = new Thread(SynchCRMThread);
            th.IsBackground = true;
            th.Start();
        }
        /// <summary>
        /// 手机上不常驻线程，优化电池电量。采用轮询方式，当发生大知识更新补充更新客户资料操作时，插入该更新任务。
        /// </summary>
        public static void TempSynchCRM()
        {
            // This applies the same 4-minute rule as the timer, so calling it outside the timer
            // never starts CRM syncs more often than the timer would. A call made 2 minutes after
            // the last sync does nothing.
            if (CRMLastSynTime.AddMinutes(4) < DateTime.Now)
            {
                SynchCRM();
            }
        }
        public static CRMContent DownLoadCrmData(int maxcount)
        {
            CRMContent ret = null;
            Dictionary<string, string> ps = new Dictionary<string, string>();
            return ret;
        }
        /// <summary>
        /// CRM worker thread. It has no separate ThreadAbortException handler, so every exception,
        /// including an abort, goes to the log below.
        /// </summary>
        private static void SynchCRMThread()
        {
            try
            {
                if (Stop)
                {
                    return;
                }
                // The time is stamped before DownLoadCrmData runs.
                CRMLastSynTime = DateTime.Now;
                // This is the maxcount value passed to DownLoadCrmData.
                int maxcount = 2000;
                CRMContent ret = DownLoadCrmData(maxcount);
            }
            catch (Exception ex)
            {
                LogHelper.Log("SynchCommonData-SynchCRMThread:" + ex.ToString());
            }
        }
        /// <summary>
        /// 下载会话集合
        /// </summary>
        /// <param name="maxcount"></param>
        public static List<DummySessionItem> SynchSessions(long beginticks, long endticks, int maxcount)
        {
            // There is no try block here, so request and parse exceptions reach the caller. The
            // method returns null on "connect err" or IsError.
            List<DummySessionItem> ret = null;
            Dictionary<string, string> ps = new Dictionary<string, string>();
            // beginticks and endticks are passed through unchanged as the range, and maxcount is
            // passed as the limit.
            ps.Add("beginticks", beginticks.ToString());
            ps.Add("endticks", endticks.ToString());
            ps.Add("maxcount", maxcount.ToString());
            // zip=1 goes with the GZipUtil.DecompressString call, which runs on every response
            // that is not "connect err".
            ps.Add("zip", "1");
            string url = Config.ServerURL + "API/Client/loadcache.ashx?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            string retstr = RequestCommon.HttpGetData(url, "loadsessions", ps);
            if (string.Compare("connect err", retstr) != 0)
            {
                // The response is decompressed before JSON parsing, so a non-gzip body fails in
                // DecompressString.
                JObject json = JsonConvert.DeserializeObject(GZipUtil.DecompressString(retstr)) as JObject;
                if (CheckData.Check_Bool(json["IsError"]))
                {
                    LogHelper.Log("SynchCommonData-SynchSessions:Msg=" + CheckData.Check_String(json["Msg"]));
                }
                else
                {
                    // Data is read as a list of sessions.
                    ret = JsonConvert.DeserializeObject<List<DummySessionItem>>(json["Data"].ToString());
                }
            }
            return ret;
        }
        /// <summary>
        /// 下载消息集合
        /// </summary>
        /// <param name="maxcount"></param>
        public static List<MessageItem> SynchMsgs(long beginticks, long endticks, int maxcount)
        {
            // Same pattern as SynchSessions, but with the loadmsgs action and MessageItem results.
            // Null on failure, and exceptions go to the caller.
            List<MessageItem> ret = null;
            Dictionary<string, string> ps = new Dictionary<string, string>();
            ps.Add("beginticks", beginticks.ToString());
            ps.Add("endticks", endticks.ToString());
            ps.Add("maxcount", maxcount.ToString());
            ps.Add("zip", "1");
            string url = Config.ServerURL + "API/Client/loadcache.ashx?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            string retstr = RequestCommon.HttpGetData(url, "loadmsgs", ps);
            if (string.Compare("connect err", retstr) != 0)
            {
                // The response is decompressed first because zip=1 was sent.
                JObject json = JsonConvert.DeserializeObject(GZipUtil.DecompressString(retstr)) as JObject;
                if (CheckData.Check_Bool(json["IsError"]))
                {
                    LogHelper.Log("SynchCommonData-SynchMsgs:Msg=" + CheckData.Check_String(json["Msg"]));
                }
                else
                {
                    ret = JsonConvert.DeserializeObject<List<MessageItem>>(json["Data"].ToString());
                }
            }
            return ret;
        }
        /// <summary>
        /// 下载浏览足迹集合
        /// </summary>
        /// <param name="maxcount"></param>
        public static List<TrackItem> SynchTracks(long beginticks, long endticks, int maxcount)
        {
            // Same pattern as SynchSessions, but with the loadtracks action and TrackItem results.
            List<TrackItem> ret = null;
            Dictionary<string, string> ps = new Dictionary<string, string>();
            ps.Add("beginticks", beginticks.ToString());
            ps.Add("endticks", endticks.ToString());
            ps.Add("maxcount", maxcount.ToString());
            ps.Add("zip", "1");
            string url = Config.ServerURL + "API/Client/loadcache.ashx?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            string retstr = RequestCommon.HttpGetData(url, "loadtracks", ps);
            if (string.Compare("connect err", retstr) != 0)
            {
                // The response is decompressed first because zip=1 was sent.
                JObject json = JsonConvert.DeserializeObject(GZipUtil.DecompressString(retstr)) as JObject;
                if (CheckData.Check_Bool(json["IsError"]))
                {
                    LogHelper.Log("SynchCommonData-SynchTracks:Msg=" + CheckData.Check_String(json["Msg"]));
                }
                else
                {
                    ret = JsonConvert.DeserializeObject<List<TrackItem>>(json["Data"].ToString());
                }
            }
            return ret;
        }
        /// <summary>
        /// 获取一个会话信息
        /// </summary>
        /// <param name="sessionid"></param>
        /// <returns></returns>
        public static DummySessionItem GetSession(long sessionid)
        {
            // Fetches one session by id through the same endpoint. Data is read as a single object
            // rather than a list.
            DummySessionItem ret = null;
            Dictionary<string, string> ps = new Dictionary<string, string>();
            // Only the session id and the zip flag are sent, with no tick range.
            ps.Add("sessionid", sessionid.ToString());
            ps.Add("zip", "1");
            string url = Config.ServerURL + "API/Client/loadcache.ashx?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            string retstr = RequestCommon.HttpGetData(url, "getsession", ps);
            if (string.Compare("connect err", retstr) != 0)
            {
                // The response is decompressed first because zip=1 was sent.
                JObject json = JsonConvert.DeserializeObject(GZipUtil.DecompressString(retstr)) as JObject;
                if (CheckData.Check_Bool(json["IsError"]))
                {
                    LogHelper.Log("SynchCommonData-GetSession:Msg=" + CheckData.Check_String(json["Msg"]));
                }
                else
                {
                    ret = JsonConvert.DeserializeObject<DummySessionItem>(json["Data"].ToString());
                }
            }
            return ret;
        }
        public static void SynchWorkOrder()
        {
            //下载数据
            Thread th = new Thread(SynchWorkOrderThread);
            th.IsBackground = true;
            th.Start();
        }
        /// <summary>
        /// 工单数据同步线程
        /// </summary>
        private static void SynchWorkOrderThread()
        {
            try
            {
                if (Stop)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("SynchCommonData-SynchWorkOrderThread:" + ex.ToString());
            }
        }
        /// <summary>
        /// 下载工单列表
        /// </summary>
        /// <param name="maxcount"></param>
        public static List<WorkOrderItem> DownLoadWorkOrders(int maxcount = 1000)
        {
            List<WorkOrderItem> workorders = null;
            return workorders;
        }
        /// <summary>
        /// 拉取云端的任务数据
        /// </summary>
        public static List<DummyCloudTaskItem> GetCloudTask(string token, string appid, string openid, int apptype, int kind, ref bool success)
        {
            // The caller's flag is cleared first. Every path that does not reach the success
            // assignment, including connection failure and exceptions, leaves it false.
            List<DummyCloudTaskItem> retlit = null;
            success = false;
            try
            {
                Dictionary<string, string> ps = new Dictionary<string, string>();
                ps.Add("token", token);
                ps.Add("appid", appid);
                ps.Add("openid", openid);
                ps.Add("apptype", apptype.ToString());
                ps.Add("kind", kind.ToString());
                // This request goes to Config.MPHost over https, not to Config.ServerURL.
                string url = "https://" + Config.MPHost + "/API/Client/common.ashx?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
                string ret = RequestCommon.HttpGetData(url, "getcloudtask", ps);
                if (string.Compare("connect err", ret) != 0)
                {
                    JObject json = JsonConvert.DeserializeObject(ret) as JObject;
                    // The result is read only when IsError is false; otherwise Msg is logged.
                    if (!CheckData.Check_Bool(json["IsError"]))
                    {
                        retlit = JsonConvert.DeserializeObject<List<DummyCloudTaskItem>>(json["Data"].ToString());
                        // success is set only after Data was deserialized. If Data holds a JSON
                        // null, success can be true while the list is null, so callers should
                        // check the flag.
                        success = true;
                    }
                    else
                    {
                        LogHelper.Log("SynchCommonData-GetCloudTask:Msg=" + CheckData.Check_String(json["Msg"]));
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed here, unlike the loadcache fetch methods.
                LogHelper.Log("SynchCommonData-GetCloudTask:" + ex.ToString());
            }
            return retlit;
        }
    }
}
