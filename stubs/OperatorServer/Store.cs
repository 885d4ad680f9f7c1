// Replacement for the service-desk server that 001_AppClient talks to: its records (field names as the
// client's models read them) and the state it keeps in memory, seeded from seed.json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;

namespace OperatorServer
{
    public class Account { public long accountid; public string name; public DateTime enddate; public int maxonlines; public long accountpermission; }
    public class Group { public long groupid; public string groupname; public string remark; public int isdel; public long pid; public int seq; }
    public class Role { public long roleid; public string rolename; public long permission; public string remark; public int isdel; public int seq; public string plist; }
    public class ReplyType { public long id; public string name; public string remark; public long pid; public int seq; public long ownerid; public long newid; public long ticks; public int isdel; }
    public class Reply
    {
        public long id; public long typeid; public string title; public string content; public string shortcut; public long ownerid; public int seq; public string keywords;
        public int contenttype; public string contenttitle; public string contentlink; public string coverimage; public string summary; public long ticks; public int isdel;
    }

    public class Operator
    {
        public long operatorid; public string operatorname; public string friendlyname; public string signature; public long groupid; public long roleid;
        public string avatar; public int sex; public string mobile; public string tel; public string email; public string qq; public string weixin; public string address;
        public int status; public DateTime lastlogintime; public string lastloginip; public long ticks;
        public string password; // plain in the seed; never sent to the client
        public bool ShouldSerializepassword() { return false; }
        [JsonIgnore] public long sid; [JsonIgnore] public DateTime lastseen; [JsonIgnore] public string devicetoken;
    }

    public class Session
    {
        public long sessionid; public int accessway; public long sessionticks; public long ticks; public DateTime sessionstarttime; public string visitorid; public string visitorname;
        public int status; public DateTime lastaccesstime; public DateTime firstvisittime; public DateTime lastvisittime; public int visitpages; public int visittimes;
        public long lastoperatorid; public string lastoperator; public string evaluate; public string evaluateremark; public DateTime chatbegin; public DateTime waitbegin; public DateTime chatstarttime;
        public DateTime lastreceivemsgtime; public DateTime lastsendmsgtime; public DateTime lasttransfertime; public long lasttransferoperatorid; public int refusetimes; public DateTime lastrefusetime;
        public string currentoperator; public long currentoperatorid; public string chatoperators; public string chatoperatorids; public long lastgroupid;
        public int vcount; public int ocount; public string ip; public string iplocation; public string pageurl; public string pagetitle; public string chatpage; public string chatpagetitle; public string useragent;
        public long transferto; public string transferremark; public int scoreinvited; // the server's own: a pending transfer, a rating invitation
    }

    public class Msg
    {
        public DateTime createtime; public string msgid; public string clientmsgid; public string content; public int msgtype; public int contenttype; public long ticks; public long sessionid;
        public string other; public string sender; public string sendername; public string receiver; public string receivername; public int temp; public int state; public string avatar;
    }

    public class Track { public DateTime createtime; public string trackid; public long ticks; public long sessionid; public string pagerefer; public string pagetitle; public string pageurl; }

    public class Seed
    {
        public Account account; public List<Group> groups; public List<Role> roles; public List<Operator> operators;
        public List<ReplyType> replytypes = new List<ReplyType>(); public List<Reply> replies = new List<Reply>();
    }

    /// <summary>MessageItem.msgtype: the numbers of the client's EnumMsgType (001 src/Code/Enums.cs), which keeps the
    /// numbers the app's own views name (1, 2, 3, 4 rating, 14 operator closed) and leaves their other literals free.</summary>
    public static class MsgType
    {
        public const int Visitor = 1, Operator = 2, System = 3, Evaluate = 4, Robot = 8, OperatorStatus = 10, VisitorStatus = 11, ModVisitor = 12,
            ClearSession = 13, OperatorClose = 14, Transfer = 15, VisitorEnd = 16, SystemClose = 17, OperatorRefuse = 19, InputEnd = 20, Inputting = 23, ChatExplain = 24;
    }

    public class Store
    {
        public readonly object Lock = new object();
        public readonly Seed Data;
        public readonly List<Session> Sessions = new List<Session>();
        public readonly List<Msg> Msgs = new List<Msg>();
        public readonly List<Track> Tracks = new List<Track>();
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly HashSet<string> oldSids = new HashSet<string>();
        TaskCompletionSource<bool> changed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        long lastTick, lastSession = 1000;

        public Store(Seed seed) { Data = seed; }

        public Account Account { get { return Data.account; } }
        public bool Expired { get { return DateTime.Now.Date > Account.enddate.Date; } }
        public Task Changed { get { lock (Lock) return changed.Task; } }

        /// <summary>One rising clock for every sessionticks, ticks and mark, close to DateTime.Now.Ticks.</summary>
        public long Tick() { lastTick = Math.Max(lastTick + 1, DateTime.Now.Ticks); return lastTick; }

        /// <summary>Wakes every held synch. Call under Lock after a change.</summary>
        public void Bump() { var t = changed; changed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously); t.TrySetResult(true); }

        public static string Md5(string s) { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s ?? ""))).ToLowerInvariant(); }
        public static string Enc(string s) { return HttpUtility.UrlEncode(s ?? ""); }
        public Operator Op(long id) { return Data.operators.FirstOrDefault(o => o.operatorid == id); }
        public Session Find(long sid) { return Sessions.FirstOrDefault(s => s.sessionid == sid); }
        public bool Online(Operator o) { return o.sid != 0 && o.lastseen > DateTime.Now.AddSeconds(-90); }

        /// <summary>Checks operatorid + sid. Null when fine; else the error word the client maps.</summary>
        public string Auth(long opid, long sid, bool synch, out Operator op)
        {
            op = null;
            if (opid <= 0 || sid <= 0) return "parm error";
            if (Expired) return "expired error";
            op = Op(opid);
            if (op != null && op.sid == sid) { op.lastseen = DateTime.Now; return null; }
            if (oldSids.Contains(opid + ":" + sid)) return "repeat log";
            return synch ? "login error2" : "not login";
        }

        public object Login(string username, string password, int status, string devicetoken, string ip, out string error)
        {
            error = null;
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password)) { error = "param error"; return null; }
            if (Expired) { error = "expired error"; return null; }
            var op = Data.operators.FirstOrDefault(o => string.Equals(o.operatorname, username, StringComparison.OrdinalIgnoreCase));
            if (op == null) { error = "username error"; return null; }
            if (!string.Equals(password, Md5(op.password), StringComparison.OrdinalIgnoreCase)) { error = "password error"; return null; }
            if (Data.operators.Count(o => o != op && Online(o)) >= Account.maxonlines) { error = "maxonlines error"; return null; }
            if (op.sid != 0) oldSids.Add(op.operatorid + ":" + op.sid);
            op.sid = Random.Shared.NextInt64(1, long.MaxValue);
            op.lastseen = op.lastlogintime = DateTime.Now;
            op.lastloginip = ip;
            op.devicetoken = devicetoken;
            SetStatus(op, status <= 0 ? 1 : status);
            return new
            {
                operators = Data.operators, groups = Data.groups, roles = Data.roles,
                operatorid = op.operatorid, groupid = op.groupid, roleid = op.roleid, sid = op.sid,
                hpwd = Md5(op.password), clientpwd = Md5(op.password), // the client sends clientpwd back as the password
                accountpermission = Account.accountpermission, loginticks = Tick(),
                customervisiblefields = "", customerfieldsname = "", robotid = "", robotname = "", robotsignature = "", robotavatar = "",
                mphost = "", wechathost = "", miyunbind = 0
            };
        }

        public void SetStatus(Operator op, int status)
        {
            op.status = status;
            op.ticks = Tick();
            Emit(null, MsgType.OperatorStatus, status.ToString(), op, temp: 1);
            Bump();
        }

        void Touch(Session s) { s.sessionticks = s.ticks = Tick(); s.lastaccesstime = DateTime.Now; }

        /// <summary>Stores a message of a session (or none) and hands it back; the caller Bumps.</summary>
        public Msg Emit(Session s, int msgtype, string content, Operator from = null, int contenttype = 0, int temp = 0, string other = null, string clientmsgid = null, Operator to = null)
        {
            var m = new Msg
            {
                createtime = DateTime.Now, ticks = Tick(), msgid = Guid.NewGuid().ToString("N"), clientmsgid = clientmsgid ?? "", content = content, msgtype = msgtype,
                contenttype = contenttype, sessionid = s == null ? 0 : s.sessionid, other = other ?? "", temp = temp,
                sender = from != null ? from.operatorid.ToString() : s == null ? "" : s.visitorid,
                sendername = from != null ? from.operatorname : s == null ? "" : s.visitorname, avatar = from == null ? "" : from.avatar,
                receiver = to != null ? to.operatorid.ToString() : from != null && s != null ? s.visitorid : "",
                receivername = to != null ? to.operatorname : from != null && s != null ? s.visitorname : ""
            };
            Msgs.Add(m);
            if (s != null) Touch(s);
            return m;
        }

        Msg Sys(Session s, Operator op, string text) { return Emit(s, MsgType.System, Enc(text), op); }

        /// <summary>Sets the status and emits visitorstatuschange (temporary: not kept by the client, not in loadmsgs).</summary>
        void Status(Session s, int status, Operator op)
        {
            s.status = status;
            string json = JsonConvert.SerializeObject(new { status, operatorid = op == null ? 0 : op.operatorid, operatorname = op == null ? "" : op.operatorname, groupid = op == null ? 0 : op.groupid });
            Emit(s, MsgType.VisitorStatus, json, op, temp: 1);
        }

        static string Merge(string list, string item)
        {
            var l = (list ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries).ToList();
            if (!l.Contains(item)) l.Add(item);
            return string.Join("|", l);
        }

        void Assign(Session s, Operator op)
        {
            s.currentoperatorid = s.lastoperatorid = op.operatorid;
            s.currentoperator = s.lastoperator = op.operatorname;
            s.lastgroupid = op.groupid;
            s.chatoperators = Merge(s.chatoperators, op.operatorname);
            s.chatoperatorids = Merge(s.chatoperatorids, op.operatorid.ToString());
            if (s.chatbegin == default) s.chatbegin = s.chatstarttime = DateTime.Now;
            Status(s, 3, op);
        }

        // ---- the visitor's side ----

        public Session Open(string name, string pageurl, string pagetitle, string ip, string useragent, bool chat)
        {
            var now = DateTime.Now;
            long id = ++lastSession;
            var s = new Session
            {
                sessionid = id, accessway = 1, visitorid = "v" + id, visitorname = string.IsNullOrEmpty(name) ? "visitor" + id : name, status = 1,
                sessionstarttime = now, firstvisittime = now, lastvisittime = now, waitbegin = now, visitpages = 1, visittimes = 1,
                ip = ip ?? "127.0.0.1", iplocation = "", pageurl = pageurl ?? "", pagetitle = pagetitle ?? "", chatpage = pageurl ?? "", chatpagetitle = pagetitle ?? "",
                useragent = useragent ?? "Mozilla/5.0", chatoperators = "", chatoperatorids = ""
            };
            Touch(s);
            Sessions.Add(s);
            if (!string.IsNullOrEmpty(pageurl))
                Tracks.Add(new Track { createtime = now, trackid = Guid.NewGuid().ToString("N"), ticks = Tick(), sessionid = id, pageurl = pageurl, pagetitle = pagetitle ?? "", pagerefer = "" });
            if (chat) Status(s, 2, null);
            Bump();
            return s;
        }

        /// <summary>A visitor's message; a browsing visitor who writes starts waiting.</summary>
        public Msg VisitorSay(long sid, int contenttype, string content, string other, out string error)
        {
            var s = Find(sid);
            error = s == null ? "sessionid error" : s.status == 0 ? "status error" : null;
            if (error != null) return null;
            if (s.status == 1) { s.waitbegin = DateTime.Now; Status(s, 2, null); }
            var m = Emit(s, MsgType.Visitor, content, null, contenttype, other: other);
            s.vcount++;
            s.lastreceivemsgtime = DateTime.Now;
            Bump();
            return m;
        }

        public string Leave(long sid)
        {
            var s = Find(sid);
            if (s == null) return "sessionid error";
            if (s.status == 0) return "status error";
            Emit(s, MsgType.VisitorEnd, Enc(s.visitorname + " left the chat"));
            Status(s, 0, Op(s.currentoperatorid));
            Bump();
            return null;
        }

        public string Rate(long sid, string score, string remark)
        {
            var s = Find(sid);
            if (s == null) return "sessionid error";
            if (s.currentoperatorid == 0) return "status error";
            s.evaluate = score;
            s.evaluateremark = remark ?? "";
            Emit(s, MsgType.Evaluate, score, null, other: remark);
            Bump();
            return null;
        }

        // ---- the operator's actions (oaction.ashx) ----

        public string SendMsg(Operator op, long sid, string clientmsgid, string content, int contenttype, out Msg m)
        {
            m = null;
            var s = Find(sid);
            if (s == null) return "sessionid error";
            if (s.status == 0) return "status error";
            m = Emit(s, MsgType.Operator, content, op, contenttype, clientmsgid: clientmsgid);
            s.ocount++;
            s.lastsendmsgtime = DateTime.Now;
            Bump();
            return null;
        }

        public string Act(Operator op, string act, long sid, long target, string remark)
        {
            var s = Find(sid);
            if (s == null) return "sessionid error";
            bool mine = s.currentoperatorid == op.operatorid;
            switch (act)
            {
                case "acceptchat":
                    if (s.status != 2 && s.status != 5) return "status error";
                    Sys(s, op, op.operatorname + " accepted the chat");
                    Assign(s, op);
                    break;
                case "refusechat":
                    if (s.status != 2) return "status error";
                    s.refusetimes++;
                    s.lastrefusetime = DateTime.Now;
                    Emit(s, MsgType.OperatorRefuse, Enc(op.operatorname + " refused the chat"), op);
                    Status(s, 0, op);
                    break;
                case "closechat":
                    if ((s.status != 3 && s.status != 4) || !mine) return "status error";
                    Emit(s, MsgType.OperatorClose, Enc(op.operatorname + " closed the chat"), op);
                    Status(s, 0, op);
                    break;
                case "invitescore":
                    if ((s.status != 3 && s.status != 0) || !mine) return "status error";
                    s.scoreinvited = 1;
                    Sys(s, op, op.operatorname + " invited the visitor to rate the service");
                    break;
                case "transferchat":
                    var to = Op(target);
                    if (to == null || to == op) return "operatorid error";
                    if (s.status != 3 || !mine) return "status error";
                    s.transferto = to.operatorid;
                    s.transferremark = remark ?? "";
                    s.lasttransfertime = DateTime.Now;
                    s.lasttransferoperatorid = op.operatorid;
                    Emit(s, MsgType.Transfer, Enc(op.operatorname + " transfers the chat to " + to.operatorname), op, other: remark, to: to);
                    break;
                case "accepttransferchat":
                case "rejecttransferchat":
                    if (s.transferto != op.operatorid) return "status error";
                    s.transferto = 0;
                    bool accept = act == "accepttransferchat";
                    Sys(s, op, op.operatorname + (accept ? " accepted the transfer" : " declined the transfer"));
                    if (accept) Assign(s, op);
                    break;
                default: return "parm error";
            }
            Bump();
            return null;
        }

        /// <summary>Keeps an uploaded file under Account/{id}/files/{folder}/ and gives its new name.</summary>
        public string SaveFile(string folder, string original, byte[] data)
        {
            string ext = System.IO.Path.GetExtension(original ?? "");
            if (ext.Length > 8 || ext.Any(c => !char.IsLetterOrDigit(c) && c != '.')) ext = "";
            string name = Tick() + ext.ToLowerInvariant();
            Files[folder + "/" + name] = data;
            return name;
        }
    }
}
