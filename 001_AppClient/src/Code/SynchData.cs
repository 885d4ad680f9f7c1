/*
 * Keeps a local cache of chat sessions, messages, tracks and operator records in step with a
 * server by polling it over and over on a BackgroundWorker. In each round, bgw_DoWork posts the
 * stored tick watermarks to the synch endpoint and returns an object array tagged "ok", "cancel"
 * or an "err" value. bgw_RunWorkerCompleted reads that tag. It either hands the decoded data to
 * OnSuccess or maps the failure to an error string for OnError, and in most cases it then calls
 * Start(false) to queue the next round. OnSuccess merges the data into SessionCacheManager and
 * OperatorCacheManager on a pool thread and publishes what changed through MessagingCenter.
 * AutoLogin refreshes the login settings in Config and then runs LoadServerCache, which pages
 * history into the cache and resets the static watermarks that later rounds send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.ComponentModel;
using Xamarin.Forms;
using System.IO;
using Newtonsoft.Json;
using AppClient.Code.Common;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Web;
using AppClient.Code.Models;
using Plugin.SimpleAudioPlayer;
using Plugin.Notifications;
using Newtonsoft.Json.Linq;

namespace AppClient.Code
{
    /// <summary>
    /// Instance hands out one lazily created object, but the constructor is public, so other
    /// instances are possible. Each instance owns its own worker, HTTP helper, error counter and
    /// Cancel flag. The tick watermarks, LastSuccessTime, IsLogining and AutoErrorCount are static,
    /// so every instance shares them.
    /// </summary>
    public class SynchData
    {
        /// <summary>
        /// Sent as "ticks" in every synch request. It is only raised, never lowered, when a
        /// response arrives. For example, if 500 is stored and the server reports 480, it stays at
        /// 500. LoadServerCache does not touch it.
        /// </summary>
        public static long ServerTicks = 0;
        /// <summary>
        /// These four values are sent as "sticks", "mticks", "tticks" and "oticks". After each
        /// successful response they are replaced outright with the server's values, even if those
        /// are lower. LoadServerCache resets STicks, MTicks and TTicks from the largest ticks found
        /// in the cache, but it leaves OTicks as it was.
        /// </summary>
        public static long STicks = 0;
        public static long MTicks = 0;
        public static long TTicks = 0;
        public static long OTicks = 0;

        /// <summary>
        /// Stamped with local time whenever a synch response parses and its IsError field is not
        /// true. Stamping happens before the Data payload is deserialized.
        /// </summary>
        public static DateTime LastSuccessTime = DateTime.MinValue;
        /// <summary>
        /// Guards AutoLogin against overlapping runs. It is set on the background task and cleared
        /// only inside BeginInvokeOnMainThread callbacks, so it stays true until the main thread
        /// has handled the outcome.
        /// </summary>
        private static bool IsLogining = false;
        /// <summary>
        /// Reset to 0 after a successful synch response or a successful auto login. It goes up by
        /// one when an auto login ends in its final failure branch. The early returns after a
        /// failed directory-server call do not count toward it.
        /// </summary>
        private static int AutoErrorCount = 0;

        private static SynchData _Instance;
        /// <summary>
        /// The object is created on the first read, which also creates and wires its
        /// BackgroundWorker. Nothing starts polling until Start is called.
        /// </summary>
        public static SynchData Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new SynchData();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// Created on the first round and kept for all later ones. Its existence is how bgw_DoWork
        /// tells a first round from a repeat one: repeat rounds wait three seconds and add a
        /// "RESET" post key before the regular keys.
        /// </summary>
        private HttpHelper httpHelper = null;

        /// <summary>
        /// Runs one synch round at a time. Start checks IsBusy, so a second call cannot overlap a
        /// running round. Each completed round queues the next one from its completion handler.
        /// </summary>
        private BackgroundWorker bgw = null;
        /// <summary>
        /// Counts failed rounds across restarts. Start(true), an "ok" result and a "cancel" result
        /// set it back to 0, while Start(false) keeps it. Once it passes 100, the failure is
        /// reported through OnError and the loop stops restarting itself.
        /// </summary>
        private int ErrorCounter = 0;

        /// <summary>
        /// Public stop flag. Stop sets it. Start(true) and the "ok" and "cancel" results clear it.
        /// While it is true, bgw_DoWork returns "cancel" without a request, OnError stays silent,
        /// and the completion handler does not restart the loop.
        /// </summary>
        public bool Cancel = false;


        /// <summary>
        /// Only wires the worker. Progress reporting is off and cancellation is on, so Stop can
        /// raise CancellationPending. No request is sent until Start runs.
        /// </summary>
        public SynchData()
        {
            bgw = new BackgroundWorker();
            bgw.WorkerReportsProgress = false;//不报告进度
            bgw.WorkerSupportsCancellation = true;//支持用户取消操作

            bgw.DoWork += new DoWorkEventHandler(bgw_DoWork);
            bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);
        }

        /// <summary>
        /// 开始
        /// </summary>
        /// <param name="start">true为开始一个新的请求，false为中断后继续重新发起一个请求</param>
        public void Start(bool start)
        {
            if (start)
            {
            }

            // When a round is already running the call does nothing, because that round restarts
            // itself on completion unless Cancel is set.
            if (!bgw.IsBusy)
            {
                // Without a positive account id, no request is made. A "parm error" is published
                // instead, unless Cancel is already true, in which case OnError drops it.
                if (Config.AccountID <= 0)
                {
                    LogHelper.Log("SynchData-Start:帐号ID为空值！");

                    SynchDataErrorEventArgs e = new SynchDataErrorEventArgs();
                    e.Error = "parm error";
                    OnError(e);
                    return;
                }

                // A fresh start clears the failure count and the Cancel flag. A resume with start
                // false keeps both, so consecutive failures keep adding up across automatic
                // restarts.
                if (start)
                {
                    this.ErrorCounter = 0;

                    this.Cancel = false;
                }

                //开始执行  
                bgw.RunWorkerAsync();
            }
        }


        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            try
            {
                // The flag is set before the worker is asked to cancel. A round that has already
                // passed its cancellation checks still finishes its request, and the completion
                // handler then sees Cancel and does not queue another round.
                this.Cancel = true;

                if (bgw.IsBusy)
                {
                    // CancelAsync only raises CancellationPending. bgw_DoWork checks it before the
                    // sleep, before the request and after the request, but it cannot interrupt the
                    // HTTP call or the three-second wait.
                    bgw.CancelAsync();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("SynchData-Stop:" + ex.ToString());
            }
        }

        /// <summary>
        /// 获取数据成功事件
        /// </summary>
        /// <param name="e"></param>
        private void OnSuccess(SynchDataSuccessEventArgs e)
        {
            try
            {
                // All processing runs inside this delegate on Task.Run. The completion handler
                // therefore returns at once and can queue the next request while this batch is
                // still being merged. Exceptions inside the delegate are logged by its own catch.
                // The outer catch only sees failures to queue the task.
                Action mTask = delegate
                 {
                     try
                     {
                         // Reminder inputs for DoRemind. chatremind collects session ids handed to
                         // this operator by a status-3 change. msgremind collects message ids of
                         // visitor messages in sessions this operator currently holds.
                         // visitorremind collects sessions whose cache entry reported needupdate.
                         // waitremind collects sessions moved to status 2.
                         List<long> chatremind = new List<long>();
                         List<string> msgremind = new List<string>();

                         List<long> visitorremind = new List<long>();
                         List<long> waitremind = new List<long>();

                         DummySynchData data = (DummySynchData)e.data;

                         // Sessions whose own record changed, either from data.sessions or from a
                         // visitor status change. After all merging is done, they are re-read from
                         // the cache and sent to the session list.
                         List<long> changesessionids = new List<long>();

                         // Sessions that gained cached messages or field updates in this batch.
                         // Membership decides whether the open chat view reloads its messages.
                         // trackchangesessionids does the same for tracks.
                         List<long> severmsgsessions = new List<long>();
                         List<long> trackchangesessionids = new List<long>();

                         List<long> changeoperatorids = new List<long>();

                         long operatorid = 0;
                         OperatorItem operatoritem = null;

                         // One entry per session, merged across every message in the batch. It is
                         // sent to the session list as a flat list, which may be empty.
                         Dictionary<long, UnreadMessage> unreadmsgs = new Dictionary<long, UnreadMessage>();

                         //处理更新的现有会话记录
                         if (data.sessions != null && data.sessions.Count > 0)
                         {
                             bool needupdate = false;

                             // AddSessionCacheModel reports through needupdate whether the cached
                             // entry warrants a reminder. Ids are de-duplicated with
                             // List.Contains, so a session listed twice is only reported once.
                             foreach (DummySessionItem item in data.sessions)
                             {
                                 needupdate = false;

                                 SessionCacheManager.AddSessionCacheModel(item, ref needupdate);

                                 if (!changesessionids.Contains(item.sessionid))
                                 {
                                     changesessionids.Add(item.sessionid);
                                 }

                                 if (needupdate)
                                 {
                                     if (!visitorremind.Contains(item.sessionid))
                                     {
                                         visitorremind.Add(item.sessionid);
                                     }
                                 }
                             }
                         }

                         //处理更新会话内容记录
                         if (data.msgs != null && data.msgs.Count > 0)
                         {
                             // Field-name-to-value maps are applied to the cached session and
                             // operator. Both are cleared at the top of each message, so fields
                             // from one message never leak into the next.
                             Dictionary<string, object> updates = new Dictionary<string, object>();
                             Dictionary<string, object> operatorupdates = new Dictionary<string, object>();

                             EnumMsgType messagetype = EnumMsgType.unknown;
                             string lastmsg = string.Empty;
                             DummySessionItem sessionitem = null;
                             bool isaddunread = false;

                             foreach (MessageItem item in data.msgs)
                             {
                                 updates.Clear();
                                 operatorupdates.Clear();

                                 // The raw int is cast to the enum. Values with no matching case
                                 // take the default branch.
                                 messagetype = (EnumMsgType)item.msgtype;
                                 lastmsg = string.Empty;

                                 isaddunread = false;

                                 sessionitem = null;
                                 // Only positive session ids are looked up. When the session is
                                 // not cached, most cases below use continue. That skips the rest
                                 // of the loop body, so the message is neither cached nor counted,
                                 // and no update is applied.
                                 if (item.sessionid > 0)
                                 {
                                     sessionitem = SessionCacheManager.GetCacheModel<DummySessionItem>(item.sessionid);
                                 }

                                 switch (messagetype)
                                 {
                                     case EnumMsgType.visitormsg:
                                         {
                                             if (sessionitem == null)
                                             {
                                                 continue;
                                             }

                                             // A visitor message moves the session's last access
                                             // time, last message preview and last message time to
                                             // this message's values.
                                             updates.Add("lastaccesstime", item.createtime);

                                             lastmsg = GetContentTypeTxt(item);

                                             updates.Add("lastmsg", lastmsg);
                                             updates.Add("lasttime", item.createtime);

                                             // The message counts as unread when this operator
                                             // currently holds the session or the session status
                                             // is 2. For example, two visitor messages in one
                                             // batch for a session held by this operator leave
                                             // unread at 2, with the preview taken from the second
                                             // message.
                                             isaddunread = sessionitem.currentoperatorid == Config.OperatorID || sessionitem.status == 2;

                                             // The first message for a session creates its entry.
                                             // Later messages in the same batch add to unread and
                                             // overwrite the preview and time, so the entry ends
                                             // up reflecting the last message in batch order.
                                             if (!unreadmsgs.ContainsKey(item.sessionid))
                                             {
                                                 unreadmsgs.Add(item.sessionid, new UnreadMessage()
                                                 {
                                                     sessionid = item.sessionid,
                                                     unread = isaddunread ? 1 : 0,
                                                     lastmsg = lastmsg,
                                                     lasttime = item.createtime
                                                 });
                                             }
                                             else
                                             {
                                                 if (isaddunread) unreadmsgs[item.sessionid].unread += 1;
                                                 unreadmsgs[item.sessionid].lastmsg = lastmsg;
                                                 unreadmsgs[item.sessionid].lasttime = item.createtime;
                                             }

                                             // A new-message reminder is only raised for sessions
                                             // this operator currently holds, keyed by message id,
                                             // so duplicates in the batch are counted once.
                                             if (sessionitem.currentoperatorid == Config.OperatorID && !msgremind.Contains(item.msgid))
                                             {
                                                 msgremind.Add(item.msgid);
                                             }
                                         }
                                         break;
                                     case EnumMsgType.operatormsg:
                                     case EnumMsgType.robotmsg:
                                         {
                                             if (sessionitem == null)
                                             {
                                                 continue;
                                             }

                                             updates.Add("lastaccesstime", item.createtime);

                                             lastmsg = GetContentTypeTxt(item);

                                             updates.Add("lastmsg", lastmsg);
                                             updates.Add("lasttime", item.createtime);

                                             // Operator and robot messages only count as unread in
                                             // sessions with accessway 2 where this operator is
                                             // the initiator or the receiver, and only when the
                                             // sender string differs from this operator's id. For
                                             // example, sender "15" with OperatorID 15 compares
                                             // equal, so the message is not counted.
                                             if (sessionitem.accessway == 2 && (sessionitem.initiator == Config.OperatorID || sessionitem.receiver == Config.OperatorID))
                                             {
                                                 isaddunread = string.Compare(item.sender, Config.OperatorID.ToString()) != 0;
                                             }
                                             else
                                             {
                                                 isaddunread = false;
                                             }

                                             if (!unreadmsgs.ContainsKey(item.sessionid))
                                             {
                                                 unreadmsgs.Add(item.sessionid, new UnreadMessage()
                                                 {
                                                     sessionid = item.sessionid,
                                                     unread = isaddunread ? 1 : 0,
                                                     lastmsg = lastmsg,
                                                     lasttime = item.createtime
                                                 });
                                             }
                                             else
                                             {
                                                 if (isaddunread) unreadmsgs[item.sessionid].unread += 1;
                                                 unreadmsgs[item.sessionid].lastmsg = lastmsg;
                                                 unreadmsgs[item.sessionid].lasttime = item.createtime;
                                             }

                                         }
                                         break;
                                     case EnumMsgType.operatorstatuschange:
                                         {
                                             // The content is parsed as an int and stored as the
                                             // status of the operator named by the message's
                                             // sender, not of any session. The sender is resolved
                                             // when operatorupdates is applied after the switch.
                                             operatorupdates.Add("status", CheckData.Check_Int(item.content));
                                         }
                                         break;
                                     case EnumMsgType.visitorstatuschange:
                                         {
                                             // A visitor status change always marks the session as
                                             // changed. The new status comes from the JSON in
                                             // content, so malformed content throws and is caught
                                             // by the delegate's catch, which abandons the rest of
                                             // the batch.
                                             if (sessionitem == null)
                                             {
                                                 continue;
                                             }

                                             updates.Add("lastaccesstime", item.createtime);

                                             if (!changesessionids.Contains(item.sessionid))
                                             {
                                                 changesessionids.Add(item.sessionid);
                                             }

                                             VisitorStatusMsg statusmsg = JsonConvert.DeserializeObject<VisitorStatusMsg>(item.content);
                                             updates.Add("status", statusmsg.status);

                                             #region 会话待接入再次转入待接入
                                             // Status 3 reassigns the session to the operator and
                                             // group in the status message and merges the operator
                                             // name into chatoperators with "|" as separator. If
                                             // the new holder is this operator, a new-chat
                                             // reminder is queued.
                                             if (statusmsg.status == 3)
                                             {
                                                 updates.Add("currentoperatorid", statusmsg.operatorid);
                                                 updates.Add("currentoperator", statusmsg.operatorname);
                                                 updates.Add("lastgroupid", statusmsg.groupid);

                                                 updates["chatoperators"] = StringHelper.MergeString(sessionitem.chatoperators, statusmsg.operatorname, "|");

                                                 if (Config.OperatorID == statusmsg.operatorid && !chatremind.Contains(sessionitem.sessionid))
                                                 {
                                                     chatremind.Add(sessionitem.sessionid);
                                                 }
                                             }
                                             else if (statusmsg.status == 4)
                                             {
                                                 // Status 4 sets the current operator and merges the
                                                 // name into inviteoperators instead of
                                                 // chatoperators.
                                                 updates.Add("currentoperatorid", statusmsg.operatorid);
                                                 updates.Add("currentoperator", statusmsg.operatorname);

                                                 updates["inviteoperators"] = StringHelper.MergeString(sessionitem.inviteoperators, statusmsg.operatorname, "|");
                                             }
                                             else if (statusmsg.status == 2)
                                             {
                                                 // Status 2 only queues a waiting reminder. Its
                                                 // status itself was already written through updates.
                                                 if (!waitremind.Contains(sessionitem.sessionid))
                                                 {
                                                     waitremind.Add(sessionitem.sessionid);
                                                 }
                                             }
                                             #endregion
                                         }
                                         break;
                                     case EnumMsgType.systemmsg:
                                         {
                                             // Unlike most cases, this one does not require the
                                             // session to be cached before it records the access
                                             // time and marks the session for a view refresh.
                                             updates.Add("lastaccesstime", item.createtime);
                                             if (!severmsgsessions.Contains(item.sessionid)) severmsgsessions.Add(item.sessionid);
                                         }
                                         break;
                                     case EnumMsgType.modvisitor:
                                         {
                                             //被转移对象客户数变化
                                             DoModVisitor(item.content);
                                             continue;
                                         }
                                     case EnumMsgType.clearsession:
                                         {
                                             // The content is a comma-separated list of session
                                             // ids, handled by DoClearSession. continue keeps the
                                             // message itself out of the cache.
                                             DoClearSession(item.content);
                                             continue;
                                         }
                                     case EnumMsgType.operatortransferchat:
                                         {
                                             if (sessionitem == null)
                                             {
                                                 continue;
                                             }

                                             // The transfer is recorded by DoTransferMsg before
                                             // this message's session updates are applied.
                                             // DoTransferMsg only acts when this operator is the
                                             // receiver.
                                             updates.Add("lastaccesstime", item.createtime);
                                             if (!severmsgsessions.Contains(item.sessionid)) severmsgsessions.Add(item.sessionid);
                                             DoTransferMsg(item);
                                         }
                                         break;
                                     case EnumMsgType.visitorendchat:
                                     case EnumMsgType.operatorclosechat:
                                     case EnumMsgType.systemclosechat:
                                     case EnumMsgType.operatorefusechat:
                                     case EnumMsgType.visitorininputend:
                                         {
                                             if (sessionitem == null)
                                             {
                                                 continue;
                                             }

                                             // Any of these closing types removes the session's
                                             // cached messages whose msgtype is 7 or 9, then
                                             // updates the access time.
                                             updates.Add("lastaccesstime", item.createtime);
                                             if (!severmsgsessions.Contains(item.sessionid)) severmsgsessions.Add(item.sessionid);

                                             SessionCacheManager.RemoveMessageItem(m => m.sessionid == item.sessionid && (m.msgtype == 7 || m.msgtype == 9));
                                         }
                                         break;
                                     case EnumMsgType.operatorevaluatechat:
                                         {
                                             if (sessionitem == null)
                                             {
                                                 continue;
                                             }

                                             // The evaluation values come straight from content
                                             // and other. This branch does not add the session to
                                             // severmsgsessions itself, but the non-empty updates
                                             // add it below.
                                             updates.Add("evaluate", item.content);
                                             updates.Add("evaluateremark", item.other);
                                         }
                                         break;
                                     case EnumMsgType.visitorininputting:
                                     case EnumMsgType.chatexplain:
                                     default:
                                         {
                                             // Every other type, including values outside the
                                             // enum, only updates the access time and flags the
                                             // session for a view refresh.
                                             updates.Add("lastaccesstime", item.createtime);
                                             if (!severmsgsessions.Contains(item.sessionid)) severmsgsessions.Add(item.sessionid);
                                         }
                                         break;
                                 }

                                 // A message is stored when its temp value is 0 or its msgtype is
                                 // 7 or 18. Other messages only drive the session updates above.
                                 if ((item.temp == 0 || item.msgtype == 18) || item.msgtype == 7)
                                 {
                                     SessionCacheManager.AddCacheModel<MessageItem>(item);
                                 }

                                 // Any session field change also counts as a server message
                                 // change, so an open chat view for that session reloads.
                                 if (updates.Count > 0)
                                 {
                                     if (!severmsgsessions.Contains(item.sessionid)) severmsgsessions.Add(item.sessionid);
                                     SessionCacheManager.UpdateCacheModel<DummySessionItem>(updates, item.sessionid);
                                 }

                                 if (operatorupdates.Count > 0)
                                 {
                                     // The operator whose status changed is taken from the
                                     // message's sender string, parsed with Check_Long.
                                     operatorid = CheckData.Check_Long(item.sender);

                                     if (!changeoperatorids.Contains(operatorid))
                                     {
                                         changeoperatorids.Add(operatorid);
                                     }

                                     OperatorCacheManager.UpdateCacheModel<OperatorItem>(operatorupdates, operatorid);
                                 }
                             }
                         }

                         //处理跟踪记录
                         if (data.tracks != null && data.tracks.Count > 0)
                         {
                             foreach (TrackItem item in data.tracks)
                             {
                                 SessionCacheManager.AddCacheModel<TrackItem>(item);

                                 if (!trackchangesessionids.Contains(item.sessionid)) trackchangesessionids.Add(item.sessionid);
                             }
                         }

                         //会话
                         List<DummySessionItem> changesessions = null;
                         // Changed sessions are read back from the cache after all merging, so
                         // subscribers get their final state rather than the raw server rows.
                         if (changesessionids.Count > 0)
                         {
                             changesessions = new List<DummySessionItem>();

                             foreach (long sessionid in changesessionids)
                             {
                                 changesessions.Add(SessionCacheManager.GetCacheModel<DummySessionItem>(sessionid));
                             }
                         }

                         //坐席
                         List<OperatorItem> operators = null;
                         if (changeoperatorids.Count > 0)
                         {
                             operators = new List<OperatorItem>();

                             foreach (long oid in changeoperatorids)
                             {
                                 operatoritem = OperatorCacheManager.GetCacheModel<OperatorItem>(oid);

                                 // Operators missing from the cache are left out of the list.
                                 if (operatoritem != null) operators.Add(operatoritem);
                             }
                         }

                         //会话列表
                         if (changesessions != null || unreadmsgs.Count > 0 || operators != null)
                         {
                             MessagingCenter.Send<SynchData, Tuple<List<DummySessionItem>, List<UnreadMessage>, List<OperatorItem>>>(this, Consts.Message_Session_Update, Tuple.Create(changesessions, unreadmsgs != null ? unreadmsgs.Values.ToList() : null, operators));
                         }

                         //当前选中会话的消息
                         long currentsessionid = CheckData.Check_Long(AppGlobal.CurrentSelected);

                         if (currentsessionid > 0 && (changesessionids.Contains(currentsessionid) || severmsgsessions.Contains(currentsessionid) || trackchangesessionids.Contains(currentsessionid)))
                         {
                             DummySessionItem sessionitem = SessionCacheManager.GetCacheModel<DummySessionItem>(currentsessionid);
                             if (sessionitem == null)
                             {
                                 // This return leaves the whole delegate, so DoRemind is not
                                 // reached for this batch.
                                 return;
                             }

                             List<MessageItem> viewmsgs = null;
                             if (severmsgsessions.Contains(currentsessionid))
                             {
                                 // Only messages newer than CurrentSelectedMsgTicks are fetched.
                                 // The field is passed by ref so GetDisplayMessages can advance
                                 // it, which keeps later batches from resending messages already
                                 // shown.
                                 viewmsgs = SessionCacheManager.GetDisplayMessages(m => m.sessionid == currentsessionid && m.ticks > AppGlobal.CurrentSelectedMsgTicks, ref AppGlobal.CurrentSelectedMsgTicks);
                             }

                             List<TrackItem> viewtracks = null;
                             if (trackchangesessionids.Contains(currentsessionid))
                             {
                                 viewtracks = SessionCacheManager.GetDisplayTracks(m => m.sessionid == currentsessionid && m.ticks > AppGlobal.CurrentSelectedTrackTicks, ref AppGlobal.CurrentSelectedTrackTicks);
                             }

                             // Either list may be null when only the other kind of record, or only
                             // the session row, changed.
                             MessagingCenter.Send<SynchData, Tuple<DummySessionItem, List<MessageItem>, List<TrackItem>>>(this, Consts.Message_Chat_Update, Tuple.Create(sessionitem, viewmsgs, viewtracks));
                         }

                         //提醒
                         DoRemind(chatremind, msgremind, visitorremind, waitremind);
                     }
                     catch (Exception ex1)
                     {
                         LogHelper.Log("SynchData-OnSuccess:" + ex1.ToString());
                     }
                 };
                Task.Run(mTask);
            }
            catch (Exception E)
            {
                LogHelper.Log("SynchData-OnSuccess:" + E.ToString());
            }
        }

        /// <summary>
        /// 提醒
        /// </summary>
        /// <param name="chatremind"></param>
        /// <param name="msgremind"></param>
        /// <param name="visitorremind"></param>
        /// <param name="waitremind"></param>
        private void DoRemind(List<long> chatremind, List<string> msgremind, List<long> visitorremind, List<long> waitremind)
        {
            try
            {
                // Returns quietly when there is no new-chat, new-message or waiting reminder.
                // visitorremind plays no part in this check.
                if (chatremind.Count == 0 && msgremind.Count == 0 && waitremind.Count == 0)
                {
                    return;
                }

                // At most one sound plays, at the end. When both sections take the audio path,
                // player ends up holding whichever section loaded last, which is the message
                // section.
                ISimpleAudioPlayer player = null;

                #region 会话
                if (Config.NewChatRemind == 1 && (chatremind.Count > 0 || waitremind.Count > 0))
                {
                    string body = string.Empty;
                    StringBuilder remindmsgs = new StringBuilder();

                    if (chatremind.Count > 0)
                    {
                        // For example, 2 chat reminders and 1 waiting reminder produce String18
                        // formatted with 2 plus ";" followed by String20 formatted with 1.
                        body += string.Format(Res.Main.String18, chatremind.Count) + ";";
                    }

                    if (waitremind.Count > 0)
                    {
                        body += string.Format(Res.Main.String20, waitremind.Count);
                    }

                    // In the background with ReceivePush at 0, a local notification carries the
                    // text, sound and optional vibration. Otherwise, in the foreground or with
                    // push enabled, a sound file is loaded and the device vibrates for 300 ms when
                    // ShakeRemind is 1.
                    if (App.IsInBackgrounded && Config.ReceivePush == 0)
                    {
                        CrossNotifications.Current.Send(new Notification()
                        {
                            Title = "ChatDesk",
                            Message = body,
                            Vibrate = Config.ShakeRemind == 1,
                            Sound = "newchat_w"
                        });
                    }
                    else
                    {
                        player = CrossSimpleAudioPlayer.Current;
                        player.Load("newchat_m.mp3");

                        if (Config.ShakeRemind == 1)
                        {
                            CrossNotifications.Current.Vibrate(300);
                        }
                    }
                }
                #endregion

                #region 消息
                if (Config.NewMsgRemind == 1 && msgremind.Count > 0)
                {
                    // The count is the number of distinct message ids gathered for sessions this
                    // operator holds.
                    string body = string.Format(Res.Main.String19, msgremind.Count);

                    if (App.IsInBackgrounded && Config.ReceivePush == 0)
                    {
                        CrossNotifications.Current.Send(new Notification()
                        {
                            Title = "ChatDesk",
                            Message = body,
                            Vibrate = Config.ShakeRemind == 1,
                            Sound = "newmsg_w"
                        });
                    }
                    else
                    {
                        player = CrossSimpleAudioPlayer.Current;
                        player.Load("newmsg_m.mp3");

                        if (Config.ShakeRemind == 1)
                        {
                            CrossNotifications.Current.Vibrate(300);
                        }
                    }
                }
                #endregion

                // Play is called once, after both sections, so a single sound covers both kinds of
                // reminder.
                if (player != null) player.Play();
            }
            catch (Exception E)
            {
                LogHelper.Log("SynchData-DoRemind:" + E.ToString());
            }
        }

        /// <summary>
        /// 被转移的对象客户数变化
        /// </summary>
        /// <param name="content"></param>
        private bool DoModVisitor(string content)
        {
            bool success = false;

            try
            {
                // The content must be a JSON object with a "visitor" member that deserializes into
                // CustomItem. Bad JSON or a missing member throws, ends in the catch and is
                // logged.
                JObject jo = JsonConvert.DeserializeObject<JObject>(content);
                if (jo == null) return success;

                CustomItem customeritem = JsonConvert.DeserializeObject<CustomItem>(jo["visitor"].ToString());
                if (customeritem == null) return success;
            }
            catch (Exception E)
            {
                LogHelper.Log("SynchData-DoModVisitor:" + E.ToString());
            }

            return success;
        }

        /// <summary>
        /// 清除会话
        /// </summary>
        private void DoClearSession(string content)
        {
            try
            {
                string[] sessionids = null;

                if (string.IsNullOrEmpty(content))
                {
                    return;
                }

                // Empty pieces are dropped. For example, "12,,15," yields "12" and "15". The ids
                // stay as strings for both the cache call and the broadcast.
                sessionids = content.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (sessionids.Length == 0) return;

                SessionCacheManager.ClearTimeOutSessions(sessionids);

                //相关会话删除
                MessagingCenter.Send<SynchData, string[]>(this, Consts.Message_Session_Remove, sessionids);
            }
            catch (Exception E)
            {
                LogHelper.Log("SynchData-DoClearSession:" + E.ToString());
            }
        }

        /// <summary>
        /// 清除长时间未处理的会话
        /// </summary>
        public void DoClearTimeoutSession()
        {
            try
            {
                // The cutoff is local time minus three hours. For example, at 14:00 the cutoff is
                // 11:00. Which sessions count as timed out is decided by SessionCacheManager.
                DateTime time = DateTime.Now.AddHours(-3);

                List<long> ids = SessionCacheManager.ClearTimeoutSessions(time);

                if (ids != null && ids.Count > 0)
                {
                    // The ids are converted to strings so this broadcast uses the same
                    // Message_Session_Remove payload as DoClearSession, letting subscribers handle
                    // both the same way.
                    string[] sessionids = ids.Select(s => s.ToString()).ToArray();

                    //相关会话删除
                    MessagingCenter.Send<SynchData, string[]>(this, Consts.Message_Session_Remove, sessionids);
                }
            }
            catch (Exception E)
            {
                LogHelper.Log("SynchData-DoClearTimeoutSession:" + E.ToString());
            }
        }

        /// <summary>
        /// 处理会话转接
        /// </summary>
        /// <param name="msg"></param>
        private void DoTransferMsg(MessageItem msg)
        {
            try
            {
                // Transfers aimed at other operators are ignored. The receiver string is parsed
                // with Check_Long before it is compared.
                if (CheckData.Check_Long(msg.receiver) != Config.OperatorID)
                {
                    return;
                }

                DummySessionItem session = SessionCacheManager.GetCacheModel<DummySessionItem>(msg.sessionid);
                if (session == null) return;

                // The record combines the message's sender, name, remark and time with the visitor
                // details of the cached session. It is skipped when the session is not cached.
                TransferItem item = new TransferItem();

                item.sessionid = msg.sessionid;
                item.lasttransferoperatorid = CheckData.Check_Long(msg.sender);
                item.operatorname = msg.sendername;
                item.transferremark = msg.other;

                item.visitorid = session.visitorid;
                item.visitorname = session.visitorname;

                item.lasttransfertime = msg.createtime;

                SessionCacheManager.AddCacheModel<TransferItem>(item);

                // The notification carries no payload, so listeners read transfers from the cache.
                MessagingCenter.Send<SynchData>(this, Consts.Message_Session_Transfer);
            }
            catch (Exception E)
            {
                LogHelper.Log("SynchData-DoTransferMsg:" + E.ToString());
            }
        }

        /// <summary>
        /// 错误事件
        /// </summary>
        /// <param name="e"></param>
        private void OnError(SynchDataErrorEventArgs e)
        {
            try
            {
                // Once Stop has set Cancel, errors are dropped, so a stopped loop produces no
                // error messages.
                if (this.Cancel) return;

                MessagingCenter.Send<SynchData, string>(this, Consts.Message_Synch_Error, e.Error);
            }
            catch (Exception E)
            {
                LogHelper.Log("SynchData-OnError:" + E.ToString());
            }
        }

        /// <summary>
        /// 同步完成事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                string errormsg = string.Empty;

                // Cancelled is true only when bgw_DoWork set e.Cancel after seeing
                // CancellationPending. The loop ends here without restarting.
                if (e.Cancelled)
                {
                    //用户请求取消操作
                    return;
                }
                else
                {
                    // An exception that escaped bgw_DoWork is counted. Up to 100, it falls through
                    // to the restart. Past 100, it is logged and reported and the loop stops.
                    if (e.Error != null)
                    {
                        //执行过程中发生错误
                        this.ErrorCounter++;
                        if (this.ErrorCounter > 100)
                        {
                            LogHelper.Log("SynchData-bgw_RunWorkerCompleted:" + e.Error.ToString());

                            errormsg = e.Error.Message;

                            SynchDataErrorEventArgs ex = new SynchDataErrorEventArgs();
                            ex.Error = errormsg;
                            OnError(ex);
                            return;
                        }
                    }
                    else
                    {
                        //执行正常
                        object[] results = (object[])e.Result;
                        // Both "err" and "err1" match here. Every such round adds one to
                        // ErrorCounter before its message text in results[1] is examined.
                        if (results[0].ToString().StartsWith("err"))
                        {
                            //err
                            this.ErrorCounter++;

                            // Past 100 failures, the failure is reported with its message text and
                            // the loop stops whatever that text is. ErrorCounter is not reset
                            // here, so only Start(true) clears it.
                            if (this.ErrorCounter > 100)
                            {
                                LogHelper.Log("SynchData-bgw_RunWorkerCompleted:" + results[0].ToString() + ";" + (results.Length > 1 ? results[1].ToString() : ""));
                                SynchDataErrorEventArgs ex = new SynchDataErrorEventArgs();
                                ex.Error = results[1].ToString();
                                OnError(ex);
                                return;
                            }

                            string errordetail = CheckData.Check_String(results[1]);
                            if (results.Length > 2) errordetail += ";" + CheckData.Check_String(results[2]);

                            // Only "err1", which bgw_DoWork produces from a caught exception, is
                            // logged on every round. Other failures are logged only when they pass
                            // the threshold.
                            if (string.Compare(results[0].ToString(), "err1") == 0)
                            {
                                LogHelper.Log("SynchData-bgw_RunWorkerCompleted:" + errordetail);
                            }

                            // A repeated-login reply is reported at once, whatever the count, and
                            // the loop stops.
                            if (string.Compare(results[1].ToString(), "repeat log") == 0)
                            {
                                SynchDataErrorEventArgs ex = new SynchDataErrorEventArgs();
                                ex.Error = "repeat log";
                                OnError(ex);
                                return;
                            }
                            else if (results[1].ToString().StartsWith("login error"))
                            {
                                SynchDataErrorEventArgs ex = new SynchDataErrorEventArgs();
                                // The login error codes are mapped. "login error4" becomes "repeat
                                // log", "login error2" and "login error3" become "not login", and
                                // any other suffix, for example "login error7", becomes
                                // "operatorid error". The loop stops in all cases.
                                if (string.Compare("login error4", results[1].ToString()) == 0)
                                {
                                    ex.Error = "repeat log";
                                }
                                else if (string.Compare("login error2", results[1].ToString()) == 0 || string.Compare("login error3", results[1].ToString()) == 0)
                                {
                                    ex.Error = "not login";
                                }
                                else
                                {
                                    ex.Error = "operatorid error";
                                }
                                OnError(ex);
                                return;
                            }
                            else if (string.Compare(results[1].ToString(), "connect error") == 0)
                            {
                                //无法连接上
                                this.ErrorCounter++;
                                if (this.ErrorCounter > 100)
                                {
                                    if (results.Length > 2)
                                    {
                                        LogHelper.Log("SynchData-bgw_RunWorkerCompleted:" + CheckData.Check_String(results[2]));
                                    }

                                    this.ErrorCounter = 0;
                                    SynchDataErrorEventArgs ex = new SynchDataErrorEventArgs();
                                    ex.Error = "connect error";
                                    OnError(ex);
                                    return;
                                }
                            }
                            else if (string.Compare(results[1].ToString(), "parm error") == 0)
                            {
                                SynchDataErrorEventArgs ex = new SynchDataErrorEventArgs();
                                ex.Error = "parm error";
                                OnError(ex);
                                return;
                            }
                            else if (string.Compare(results[1].ToString(), "server reset") == 0)
                            {
                                SynchDataErrorEventArgs ex = new SynchDataErrorEventArgs();
                                ex.Error = "server reset";
                                OnError(ex);
                                return;
                            }
                            else if (string.Compare(results[1].ToString(), "server error") == 0)
                            {
                                SynchDataErrorEventArgs ex = new SynchDataErrorEventArgs();
                                ex.Error = "server error";
                                OnError(ex);
                                return;
                            }
                            else if (string.Compare(results[1].ToString(), "expired error") == 0)
                            {
                                SynchDataErrorEventArgs ex = new SynchDataErrorEventArgs();
                                ex.Error = "expired error";
                                OnError(ex);
                                return;
                            }
                        }
                        else if (string.Compare(results[0].ToString(), "ok") == 0)
                        {
                            //ok
                            this.ErrorCounter = 0;
                            this.Cancel = false;

                            if (results[1] != null)
                            {
                                SynchDataSuccessEventArgs ex = new SynchDataSuccessEventArgs();
                                ex.data = results[1];
                                OnSuccess(ex);
                            }
                        }
                        else if (string.Compare(results[0].ToString(), "cancel") == 0)
                        {
                            //取消
                            this.ErrorCounter = 0;
                            this.Cancel = false;
                            return;
                        }
                    }
                }

                // Every path that reaches here restarts unless Cancel was set in the meantime.
                // This includes successes, unmatched "err" texts such as "data null", and failures
                // still under the threshold. BackgroundWorker clears IsBusy before raising
                // RunWorkerCompleted, so Start(false) can queue the next round from inside this
                // handler.
                if (!this.Cancel)
                {
                    if (string.IsNullOrEmpty(errormsg))
                    {
                        this.Start(false);
                    }
                }
            }
            catch (Exception E)
            {
                LogHelper.Log("SynchData-bgw_RunWorkerCompleted:" + E.ToString());
            }
        }

        /// <summary>
        /// 开始线程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = sender as BackgroundWorker;

            try
            {
                // Checked before and after the pause and again after the request, so a Stop that
                // arrives in those windows ends the round as cancelled.
                if (bw.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                // Stop set the flag without the worker seeing CancellationPending, so the round
                // returns a "cancel" result instead of making a request.
                if (this.Cancel)
                {
                    e.Result = new object[] { "cancel" };
                    return;
                }

                if (this.httpHelper == null)
                {
                    this.httpHelper = new HttpHelper();
                    // These settings are applied once. Later rounds reuse the same helper and its
                    // connection settings.
                    this.httpHelper.PostMode = 2;
                    this.httpHelper.HandleCookies = false;
                    this.httpHelper.KeepAlive = true;
                    this.httpHelper.Timeout = 60;
                }
                else
                {
                    // The three-second wait on the worker thread paces every round after the
                    // first, including rounds that follow a failure.
                    System.Threading.Thread.Sleep(3000);
                    this.httpHelper.AddPostKey("RESET", "");
                }

                if (bw.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                // Each round posts the operator id, the session id from login, all five watermarks
                // and "zip" set to "1". With zip set, the reply is compressed, which is why it is
                // decompressed below.
                this.httpHelper.AddPostKey("act", "synch");
                this.httpHelper.AddPostKey("operatorid", Config.OperatorID.ToString());
                this.httpHelper.AddPostKey("sid", Config.SID.ToString());

                this.httpHelper.AddPostKey("ticks", ServerTicks.ToString());
                this.httpHelper.AddPostKey("sticks", STicks.ToString());
                this.httpHelper.AddPostKey("mticks", MTicks.ToString());
                this.httpHelper.AddPostKey("tticks", TTicks.ToString());
                this.httpHelper.AddPostKey("oticks", OTicks.ToString());

                this.httpHelper.AddPostKey("zip", "1");

                // The id of a selected visitor session is sent only once per time IsInputState is
                // set to 1. The flag is cleared right after the key is added.
                if (AppGlobal.IsInputState == 1 && !string.IsNullOrEmpty(AppGlobal.CurrentSelected) && AppGlobal.CurrentSelectedKind == EnumSelectedKind.visitor)
                {
                    this.httpHelper.AddPostKey("inputting", AppGlobal.CurrentSelected);
                    AppGlobal.IsInputState = 0;
                }

                // The _t parameter uses the current tick count, so every round's URL is different.
                string url = $"{Config.ServerURL}API/Client/synch.ashx?accountid={Config.AccountID}&_t={DateTime.Now.Ticks}";

                string html = this.httpHelper.GetUrl(url);

                // Transport failures become a "connect error" result carrying the helper's own
                // message in the third slot, which the completion handler logs only past its
                // threshold.
                if (this.httpHelper.Error)
                {
                    //无法连接到远程服务器
                    e.Result = new object[] { "err", "connect error", this.httpHelper.ErrorMsg };
                    return;
                }

                if (bw.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                if (string.IsNullOrEmpty(html))
                {
                    e.Result = new object[] { "err", "data null" };
                    return;
                }

                // The reply is decompressed and then parsed. If decompression or parsing throws,
                // the outer catch turns it into an "err1" result. A reply that is not a JSON
                // object becomes "data err".
                html = GZipUtil.DecompressString(html);
                JObject jo = JsonConvert.DeserializeObject(html) as JObject;
                if (jo == null)
                {
                    e.Result = new object[] { "err", "data err" };
                    return;
                }

                if (CheckData.Check_Bool(jo["IsError"]))
                {
                    // The server's Msg text becomes the second slot. The completion handler
                    // matches that slot against codes such as "repeat log" and "login error…".
                    e.Result = new object[] { "err", CheckData.Check_String(jo["Msg"]) };
                    return;
                }

                LastSuccessTime = DateTime.Now;
                AutoErrorCount = 0;

                DummySynchData data = JsonConvert.DeserializeObject<DummySynchData>(jo["Data"].ToString());

                // The ticks value only moves forward. The other four watermarks take the server's
                // values as they are, so the next round asks from exactly where this response
                // ended.
                if (ServerTicks < data.ticks) ServerTicks = data.ticks;

                STicks = data.sticks;
                MTicks = data.mticks;
                TTicks = data.tticks;
                OTicks = data.oticks;

                e.Result = new object[] { "ok", data };



            }
            catch (Exception ex)
            {
                // Any exception in the round is reduced to its message under the "err1" tag. It is
                // counted, logged and retried rather than raised.
                e.Result = new object[] { "err1", ex.Message };
                return;
            }
        }

        /// <summary>
        /// 总览数据库到本地缓存
        /// </summary>
        public void LoadServerCache()
        {
            try
            {
                // Sessions, messages and tracks are each paged in blocks of up to 1000 items, up
                // to Config.LoginTicks. For example, 2350 sessions load as pages of 1000, 1000 and
                // 350, and the short third page ends the loop. With exactly 2000, the third call
                // returns an empty list and the while condition ends the loop.
                int takecount = 1000;
                long skipticks = 0;
                long maxticks = Config.LoginTicks;

                List<DummySessionItem> items = SynchCommonData.SynchSessions(skipticks, maxticks, takecount);

                while (items != null && items.Count > 0)
                {
                    foreach (DummySessionItem item in items)
                    {
                        //会话资料
                        SessionCacheManager.AddCacheModel<DummySessionItem>(item);
                    }

                    if (items.Count == takecount)
                    {
                        // The last item's sessionticks becomes the skip value for the next
                        // request, so each page continues from where the previous one ended.
                        skipticks = items[items.Count - 1].sessionticks;
                        items = SynchCommonData.SynchSessions(skipticks, maxticks, takecount);
                    }
                    else
                    {
                        break;
                    }
                }

                skipticks = 0;
                maxticks = Config.LoginTicks;
                List<MessageItem> msgs = SynchCommonData.SynchMsgs(skipticks, maxticks, takecount);

                while (msgs != null && msgs.Count > 0)
                {
                    // Rebuilt for each page. It keeps only the last preview text and time per
                    // session in page order. For example, three text messages for one session
                    // leave just the third one's text and time to be written.
                    Dictionary<long, Tuple<string, DateTime>> lastmsgs = new Dictionary<long, Tuple<string, DateTime>>();

                    EnumMsgType messagetype = EnumMsgType.unknown;
                    string lastmsg = string.Empty;
                    long sessionid = 0;

                    foreach (MessageItem item in msgs)
                    {
                        sessionid = item.sessionid;

                        messagetype = (EnumMsgType)item.msgtype;
                        lastmsg = string.Empty;

                        //历史数据默认为已读
                        item.read = 1;
                        //消息资料
                        SessionCacheManager.AddCacheModel<MessageItem>(item);

                        switch (messagetype)
                        {
                            case EnumMsgType.visitormsg:
                                {
                                    // Messages with empty content give no preview. The break
                                    // leaves the switch, and no preview is recorded for that
                                    // message.
                                    if (string.IsNullOrEmpty(item.content))
                                    {
                                        break;
                                    }

                                    lastmsg = GetContentTypeTxt(item);
                                }
                                break;
                            case EnumMsgType.operatormsg:
                            case EnumMsgType.robotmsg:
                                {
                                    if (string.IsNullOrEmpty(item.content))
                                    {
                                        break;
                                    }

                                    lastmsg = GetContentTypeTxt(item);
                                }
                                break;
                        }

                        // An empty preview, including the empty string GetContentTypeTxt returns
                        // after an exception, leaves the session's stored preview unchanged.
                        if (!string.IsNullOrEmpty(lastmsg))
                        {
                            lastmsgs[sessionid] = Tuple.Create<string, DateTime>(lastmsg, item.createtime);
                        }
                    }

                    if (lastmsgs.Count > 0)
                    {
                        foreach (var kv in lastmsgs)
                        {
                            SessionCacheManager.UpdateCacheModel<DummySessionItem>(new Dictionary<string, object>() { { "lastmsg", kv.Value.Item1 }, { "lasttime", kv.Value.Item2 } }, kv.Key);
                        }
                    }

                    if (msgs.Count == takecount)
                    {
                        skipticks = msgs[msgs.Count - 1].ticks;
                        msgs = SynchCommonData.SynchMsgs(skipticks, maxticks, takecount);
                    }
                    else
                    {
                        break;
                    }
                }

                skipticks = 0;
                maxticks = Config.LoginTicks;
                List<TrackItem> tracks = SynchCommonData.SynchTracks(skipticks, maxticks, takecount);

                while (tracks != null && tracks.Count > 0)
                {
                    foreach (TrackItem item in tracks)
                    {
                        SessionCacheManager.AddCacheModel<TrackItem>(item);
                    }

                    if (tracks.Count == takecount)
                    {
                        skipticks = tracks[tracks.Count - 1].ticks;
                        tracks = SynchCommonData.SynchTracks(skipticks, maxticks, takecount);
                    }
                    else
                    {
                        break;
                    }
                }

                // After the full load, the three watermarks start from the largest ticks in the
                // cache, so the next synch round only asks for newer records. OTicks and
                // ServerTicks are left as they were.
                STicks = SessionCacheManager.GetMaxTicks<DummySessionItem>();
                MTicks = SessionCacheManager.GetMaxTicks<MessageItem>();
                TTicks = SessionCacheManager.GetMaxTicks<TrackItem>();
            }
            catch (Exception E)
            {
                LogHelper.Log("SynchData-LoadServerCache:" + E.ToString());
            }
        }

        /// <summary>
        /// 获得消息类型字串
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private string GetContentTypeTxt(MessageItem item)
        {
            try
            {
                string txtmsg = item.content;

                // The content is URL-decoded. Image tags whose src path contains /Web/faces/ are
                // replaced with the String16 text, and the remaining HTML is then reduced to plain
                // text.
                txtmsg = Regex.Replace(HttpUtility.UrlDecode(item.content), @"<img.*?src=.*?/Web/faces/.*?>", Res.Main.String16);

                //清除HTML
                txtmsg = StringHelper.HtmlToTxt(txtmsg);

                // Content types with a fixed resource text override the converted content
                // completely. Some of the comparisons use enum members and others raw numbers.
                if (item.contenttype == EnumInstantChatMessageType.IMAGE)
                {
                    txtmsg = Res.Main.String14;
                }
                else if (item.contenttype == 2)
                {
                    txtmsg = Res.Main.String15;
                }
                else if (item.contenttype == 4)
                {
                    txtmsg = Res.Main.String36;
                }
                else if (item.contenttype == 5)
                {
                    txtmsg = Res.Main.String37;
                }
                else if (item.contenttype == 3)
                {
                    txtmsg = Res.Main.String38;
                }
                else if (item.contenttype == EnumInstantChatMessageType.LINK)
                {
                    txtmsg = Res.Main.String39;
                }
                else if (item.contenttype == 7)
                {
                    txtmsg = Res.Main.String40;
                }
                else if (item.contenttype == EnumInstantChatMessageType.CARD)
                {
                    txtmsg = Res.Main.String45;
                }
                else if (item.contenttype == 11)
                {
                    txtmsg = Res.Main.String51;
                }
                else if (item.contenttype == 9)
                {
                    // For this content type, the decoded content is read as JSON. The preview is a
                    // sentence built around NickName, with different wording for messages sent by
                    // an operator than for others. If the content is not a JSON object, the
                    // plain-text conversion stays as the preview.
                    JObject jo = JsonConvert.DeserializeObject(HttpUtility.UrlDecode(item.content)) as JObject;
                    if (jo != null)
                    {
                        if (item.msgtype == (int)EnumMsgType.operatormsg)
                        {
                            txtmsg = $"你推荐了{CheckData.HtmlToText(CheckData.Check_String(jo["NickName"]))}";
                        }
                        else
                        {
                            txtmsg = $"向你推荐了{CheckData.HtmlToText(CheckData.Check_String(jo["NickName"]))}";
                        }
                    }
                }
                else if (item.contenttype == 10)
                {
                    // The content is read as JSON and the preview is a sentence built around
                    // NickName. If the content is not a JSON object, the plain-text conversion
                    // stays as the preview.
                    JObject jo = JsonConvert.DeserializeObject(HttpUtility.UrlDecode(item.content)) as JObject;
                    if (jo != null)
                    {
                        txtmsg = $"{CheckData.Check_String(jo["NickName"])}想要将你加为朋友";
                    }
                }

                return txtmsg;
            }
            catch (Exception E)
            {
                LogHelper.Log("SynchData-GetContentTypeTxt:" + E.ToString());
                // An empty string on failure lets LoadServerCache skip the preview. In OnSuccess,
                // however, the empty text is stored as the session's last message.
                return string.Empty;
            }
        }

        /// <summary>
        /// 自动登录
        /// </summary>
        public void AutoLogin()
        {
            // This quick check avoids queuing a task at all. The check inside the task covers
            // calls that arrive before the first task sets the flag.
            if (IsLogining) return;

            Task.Run(() => 
            {
                if (IsLogining)
                {
                    return;
                }

                IsLogining = true;
                bool success = false;

                try
                {
                    int status = Config.LoginStatus;
                    // A stored status of 0 is sent as online. Any other stored status is sent as
                    // it is and saved back on success.
                    if (status == 0)
                    {
                        status = (int)EnumOperatorStatus.online;//恢复为在线
                    }

                    // Without a password, operator name or account id, no request is made, and the
                    // final block reports "autologinfail".
                    if (string.IsNullOrEmpty(Config.ClientPWD) || string.IsNullOrEmpty(Config.OperatorName) || Config.AccountID == 0)
                    {
                        success = false;
                    }
                    else
                    {
                        ErrorCodeItem errormsg = new ErrorCodeItem();
                        DSItem dsitem = null;

                        string url = string.Empty;
                        string html = string.Empty;
                        JObject jo = null;
                        string msg = string.Empty;

                        // The first request asks the directory server in Res.Editon.DSServer for
                        // the account's hosts. The username and client id are URL-encoded into the
                        // query.
                        url = $"{Res.Editon.DSServer}API/Client/ds.ashx?username={HttpUtility.UrlEncode(Config.OperatorName)}&clientid={HttpUtility.UrlEncode(Config.ClientID)}&accountid={Config.AccountID}&_t={DateTime.Now.Ticks}";
                        html = RequestCommon.HttpGetData(url, "gethost", null);
                        // A failed directory call reports the failure and returns early on the
                        // main thread. This skips the final block, so AutoErrorCount does not
                        // change on this path.
                        if (string.IsNullOrEmpty(html) || string.Compare("connect err", html) == 0)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                IsLogining = false;
                                MessagingCenter.Send<SynchData, string>(this, Consts.Message_Synch_Error, "autologinfail");
                            });
                            return;
                        }

                        jo = JsonConvert.DeserializeObject(html) as JObject;
                        if (jo == null || CheckData.Check_Bool(jo["IsError"]))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                IsLogining = false;
                                MessagingCenter.Send<SynchData, string>(this, Consts.Message_Synch_Error, "autologinfail");
                            });
                            return;
                        }

                        dsitem = new DSItem();
                        dsitem.accountid = CheckData.Check_Int(jo["Data"]["accountid"]);
                        dsitem.host = CheckData.Check_String(jo["Data"]["host"]);
                        dsitem.clienthost = CheckData.Check_String(jo["Data"]["clienthost"]);
                        dsitem.updateurl = CheckData.Check_String(jo["Data"]["updateurl"]);

                        Config.WebURL = "https://" + dsitem.host + "/";
                        // WebURL always uses host. ServerURL prefers clienthost and falls back to
                        // host when clienthost is empty. Both are rebuilt as https URLs ending in
                        // "/", and later synch rounds use ServerURL.
                        Config.ServerURL = "https://" + (string.IsNullOrEmpty(dsitem.clienthost) ? dsitem.host : dsitem.clienthost) + "/";

                        //登录
                        url = $"{Config.ServerURL}API/Client/login.ashx?act=login&accountid={Config.AccountID}";

                        Dictionary<string, string> parms = new Dictionary<string, string>();
                        parms.Add("username", Config.OperatorName);
                        parms.Add("password", Config.ClientPWD);
                        parms.Add("mac", Config.ClientID);
                        parms.Add("clientid", Config.ClientID);
                        // The device token is only sent when ReceivePush is 1. Otherwise an empty
                        // value is posted.
                        parms.Add("devicetoken", Config.ReceivePush == 1 ? Config.DeviceToken : "");

                        parms.Add("version", PlatformInfoService.PlatformInfo.GetAppVersion());
                        // Android is sent as 1, iOS as 2, and any other platform as 0.
                        int devtype = 0;
                        if (Device.RuntimePlatform == "Android")
                        {
                            devtype = 1;
                        }
                        else if (Device.RuntimePlatform == "iOS")
                        {
                            devtype = 2;
                        }
                        parms.Add("device", devtype.ToString());
                        parms.Add("status", status.ToString());
                        parms.Add("zip", "1");

                        html = RequestCommon.HttpGet(url, parms, "");
                        if (string.IsNullOrEmpty(html) || string.Compare("connect err", html) == 0)
                        {
                            // Failure texts only go into errormsg. Since success stays false, the
                            // final block reports "autologinfail" for every failure reached from
                            // here.
                            errormsg.tip = Res.Login.String1;
                        }
                        else
                        {
                            html = GZipUtil.DecompressString(html);
                            jo = JsonConvert.DeserializeObject(html) as JObject;
                            if (jo == null)
                            {
                                errormsg.tip = Res.Login.String2;
                            }
                            else
                            {
                                string tip = string.Empty;
                                if (CheckData.Check_Bool(jo["IsError"]))
                                {
                                    msg = jo["Msg"].ToString();
                                    errormsg.code = msg;

                                    // Each known server code picks its own Res.Login text. Any
                                    // unknown code falls back to String9. The raw code is logged
                                    // either way.
                                    if (string.Compare(msg, "param error") == 0 || string.Compare(msg, "clientid error") == 0)
                                    {
                                        tip = Res.Login.String3;
                                    }
                                    else if (string.Compare(msg, "accountid error") == 0)
                                    {
                                        tip = Res.Login.String4;
                                    }
                                    else if (string.Compare(msg, "expired error") == 0)
                                    {
                                        tip = Res.Login.String5;
                                    }
                                    else if (string.Compare(msg, "username error") == 0)
                                    {
                                        tip = Res.Login.String6;
                                    }
                                    else if (string.Compare(msg, "password error") == 0)
                                    {
                                        tip = Res.Login.String7;
                                    }
                                    else if (string.Compare(msg, "temp password error") == 0)
                                    {
                                        tip = Res.Login.String11;
                                    }
                                    else if (string.Compare(msg, "update db error") == 0 || string.Compare(msg, "update cache error") == 0)
                                    {
                                        tip = Res.Login.String8;
                                    }
                                    else if (string.Compare(msg, "login location error") == 0)
                                    {
                                        tip = Res.Login.String10;
                                    }
                                    else if (string.Compare(msg, "maxonlines error") == 0)
                                    {
                                        tip = Res.Login.String13;
                                    }
                                    else
                                    {
                                        tip = Res.Login.String9;
                                    }

                                    errormsg.tip = tip;
                                    LogHelper.Log("frmLogin-Login:msg=" + msg);
                                }
                                else
                                {
                                    // The operators, groups and roles in Data are cached before
                                    // the Config fields are read, because the role's permission
                                    // and this operator's avatar are looked up from that cache.
                                    List<DummyOperatorItem> operators = JsonConvert.DeserializeObject<List<DummyOperatorItem>>(jo["Data"]["operators"].ToString());
                                    OperatorCacheManager.AddListToCache<DummyOperatorItem>(operators);

                                    List<OperatorGroupItem> groups = JsonConvert.DeserializeObject<List<OperatorGroupItem>>(jo["Data"]["groups"].ToString());
                                    OperatorCacheManager.AddListToCache<OperatorGroupItem>(groups);

                                    List<RoleItem> roles = JsonConvert.DeserializeObject<List<RoleItem>>(jo["Data"]["roles"].ToString());
                                    OperatorCacheManager.AddListToCache<RoleItem>(roles);

                                    Config.UpdateURL = dsitem.updateurl;
                                    Config.OperatorID = CheckData.Check_Long(jo["Data"]["operatorid"]);
                                    Config.GroupID = CheckData.Check_Long(jo["Data"]["groupid"]);
                                    Config.RoleID = CheckData.Check_Long(jo["Data"]["roleid"]);

                                    RoleItem roleitem = OperatorCacheManager.GetCacheModel<RoleItem>(Config.RoleID);
                                    // A role missing from the cache gives a permission of 0.
                                    Config.Permission = roleitem != null ? roleitem.permission : 0;

                                    Config.SID = CheckData.Check_Long(jo["Data"]["sid"]);

                                    Config.HistoryPWD = CheckData.Check_String(jo["Data"]["hpwd"]);
                                    // The password stored for the next auto login is replaced with
                                    // the value the server returns.
                                    Config.ClientPWD = CheckData.Check_String(jo["Data"]["clientpwd"]);

                                    Config.AccountPermission = CheckData.Check_Long(jo["Data"]["accountpermission"]);
                                    // LoginTicks is set before LoadServerCache runs, because it is
                                    // the upper bound for every history page loaded there.
                                    Config.LoginTicks = CheckData.Check_Long(jo["Data"]["loginticks"]);
                                    Config.Avatar = OperatorCacheManager.GetCacheModel<DummyOperatorItem>(Config.OperatorID).avatar;

                                    Config.LoginStatus = status;
                                    Config.RunState = 1;

                                    //访客可见字段
                                    Config.CustomerVisibleFields = CheckData.Check_String(jo["Data"]["customervisiblefields"]);
                                    Config.CustomerFieldsName = CheckData.Check_String(jo["Data"]["customerfieldsname"]);

                                    //官方账号
                                    Config.RobotID = CheckData.Check_String(jo["Data"]["robotid"]);
                                    Config.RobotName = CheckData.Check_String(jo["Data"]["robotname"]);
                                    Config.RobotSignature = CheckData.Check_String(jo["Data"]["robotsignature"]);
                                    Config.RobotAvatar = CheckData.Check_String(jo["Data"]["robotavatar"]);
                                    
                                    //第三方接入
                                    Config.MPHost = CheckData.Check_String(jo["Data"]["mphost"]);
                                    Config.WeChatHost = CheckData.Check_String(jo["Data"]["wechathost"]);
                                    Config.MiYunBind = CheckData.Check_Int(jo["Data"]["miyunbind"]) == 1;

                                    success = true;

                                    //加载服务器缓存数据到本地
                                    try
                                    {
                                        // History is loaded synchronously on this task before the
                                        // chat list is told to reload. A failure here is logged,
                                        // but the login still counts as successful.
                                        SynchData.Instance.LoadServerCache();

                                        //刷新聊天界面
                                        MessagingCenter.Send<SynchData>(this, Consts.Message_ChatList_Reload);
                                    }
                                    catch (Exception E)
                                    {
                                        LogHelper.Log("SynchData-AutoLogin:" + E.ToString());
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception E)
                {
                    LogHelper.Log("SynchData-AutoLogin:" + E.ToString());
                }

                // The outcome is handled on the main thread. The login flag is cleared first. A
                // failure increments AutoErrorCount and broadcasts "autologinfail", while a
                // success clears the count and calls AppGlobal.Start.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsLogining = false;

                    if (!success)
                    {
                        AutoErrorCount++;
                        MessagingCenter.Send<SynchData, string>(this, Consts.Message_Synch_Error, "autologinfail");
                    }
                    else
                    {
                        AutoErrorCount = 0;

                        AppGlobal.Start();
                    }
                });
            });
        }

        ~SynchData()
        {
            // The worker is disposed when the object is collected. Instance keeps its object
            // referenced for the life of the process.
            this.bgw.Dispose();
        }
    }
}
