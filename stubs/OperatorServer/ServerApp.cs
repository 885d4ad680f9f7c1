// Replacement for the service-desk server that 001_AppClient talks to: the web host (Kestrel, TLS from
// stubs/certs), the client's API/Client/*.ashx endpoints, the visitor's own endpoints, read-outs for tests,
// and the files (uploads, avatars, face images).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OperatorServer
{
    public class Answer { public bool IsError; public string Msg = ""; public object Data; }

    public static class ServerApp
    {
        /// <summary>How long a synch with nothing new is held before it answers empty.</summary>
        const int HoldSeconds = 25;
        static readonly string[] CardFields = { "friendlyname", "signature", "mobile", "tel", "email", "qq", "weixin", "address" };
        static readonly byte[] Png = BlankPng();

        public static WebApplication Create(string url, string seedPath = null)
        {
            var store = new Store(JsonConvert.DeserializeObject<Seed>(File.ReadAllText(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"))));
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            if (url.StartsWith("https:", StringComparison.OrdinalIgnoreCase))
            {
                var cert = LoadCert();
                builder.WebHost.ConfigureKestrel(k => k.ConfigureHttpsDefaults(h => h.ServerCertificate = cert));
            }
            var app = builder.Build();
            app.Map("/API/Client/{page}.ashx", ctx => Client(ctx, store));
            app.MapPost("/visitor/open", ctx => Open(ctx, store));
            app.MapPost("/visitor/{sid:long}/{kind}", ctx => Visitor(ctx, store));
            app.MapGet("/state/session/{sid:long}", (long sid) => SessionState(store, sid));
            app.MapGet("/state/operator/{id:long}", (long id) => OperatorState(store, id));
            app.MapGet("/Account/{aid:long}/files/{folder}/{name}", (long aid, string folder, string name) =>
            {
                byte[] b = null;
                lock (store.Lock) if (aid == store.Account.accountid) store.Files.TryGetValue(folder + "/" + name, out b);
                if (b == null) return Results.NotFound();
                return Results.Bytes(b, new FileExtensionContentTypeProvider().TryGetContentType(name, out string type) ? type : "application/octet-stream");
            });
            app.MapGet("/Web/faces/qq/{n:int}.png", () => Results.Bytes(Png, "image/png"));
            return app;
        }

        static X509Certificate2 LoadCert()
        {
            string crt = Environment.GetEnvironmentVariable("APPCLIENT_CERT"), key = Environment.GetEnvironmentVariable("APPCLIENT_CERT_KEY");
            if (string.IsNullOrEmpty(crt)) crt = FindInRepo("localhost.crt");
            if (string.IsNullOrEmpty(key)) key = Path.ChangeExtension(crt, ".key");
            return X509Certificate2.CreateFromPemFile(crt, key);
        }

        static string FindInRepo(string file)
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    string p = Path.Combine(d.FullName, "stubs", "certs", file);
                    if (File.Exists(p)) return p;
                }
            throw new FileNotFoundException("No stubs/certs/" + file + ": run stubs/make-cert.sh first.");
        }

        /// <summary>A transparent 1x1 PNG: the placeholder served for every face image.</summary>
        static byte[] BlankPng()
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            void Chunk(string type, byte[] data)
            {
                byte[] td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
                uint crc = 0xFFFFFFFF;
                foreach (byte b in td) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
                png.Write(BitConverter.GetBytes(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(data.Length)));
                png.Write(td);
                png.Write(BitConverter.GetBytes(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(~crc)));
            }
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true)) z.Write(new byte[5]); // filter 0, RGBA 0,0,0,0
            Chunk("IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 6, 0, 0, 0 });
            Chunk("IDAT", pixels.ToArray());
            Chunk("IEND", new byte[0]);
            return png.ToArray();
        }

        static long L(string s) { long.TryParse(s, out long v); return v; }
        static Answer Ok(object data, string msg = "") { return new Answer { Data = data, Msg = msg }; }
        static Answer Err(string msg) { return new Answer { IsError = true, Msg = msg }; }

        /// <summary>zip=1 replies: the whole body as base64 of the gzip of its UTF-8 JSON.</summary>
        public static string Zip(string s)
        {
            var ms = new MemoryStream();
            using (var gz = new GZipStream(ms, CompressionLevel.Optimal, true)) gz.Write(Encoding.UTF8.GetBytes(s));
            return Convert.ToBase64String(ms.ToArray());
        }

        static async Task Send(HttpContext ctx, Answer reply, bool zip = false)
        {
            string s = JsonConvert.SerializeObject(reply);
            ctx.Response.ContentType = zip ? "text/plain; charset=utf-8" : "application/json; charset=utf-8";
            try { await ctx.Response.WriteAsync(zip ? Zip(s) : s); } catch (Exception) when (ctx.RequestAborted.IsCancellationRequested) { }
        }

        /// <summary>Form fields (url-encoded or multipart), else a JSON body; a multipart "file" or JSON {name, base64}.</summary>
        class Input
        {
            public Dictionary<string, string> V = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public string FileName; public byte[] File;
            public string this[string k] { get { return V.TryGetValue(k, out string v) ? v : null; } }
        }

        static async Task<Input> Read(HttpRequest r)
        {
            var i = new Input();
            foreach (var kv in r.Query) i.V[kv.Key] = kv.Value.ToString();
            if (r.HasFormContentType)
            {
                var form = await r.ReadFormAsync();
                foreach (var kv in form) i.V[kv.Key] = kv.Value.ToString();
                var file = form.Files.GetFile("file");
                if (file == null) return i;
                var ms = new MemoryStream();
                await file.CopyToAsync(ms);
                i.File = ms.ToArray();
                i.FileName = file.FileName;
                return i;
            }
            string text = (await new StreamReader(r.Body).ReadToEndAsync()).Trim();
            if (text.StartsWith("{"))
                foreach (var p in JObject.Parse(text).Properties()) i.V[p.Name] = p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Formatting.None);
            else foreach (var kv in QueryHelpers.ParseQuery(text)) i.V[kv.Key] = kv.Value.ToString();
            if (!string.IsNullOrEmpty(i["base64"])) { i.File = Convert.FromBase64String(i["base64"]); i.FileName = i["name"] ?? "file"; }
            return i;
        }

        // ---- the client's endpoints: API/Client/{page}.ashx?accountid=..., act in the form (or the query) ----

        static async Task Client(HttpContext ctx, Store st)
        {
            var i = await Read(ctx.Request);
            string page = ((string)ctx.GetRouteValue("page")).ToLowerInvariant(), act = i["act"] ?? "";
            bool zip = i["zip"] == "1";
            Answer reply;
            if (L(i["accountid"]) != st.Account.accountid) reply = Err("accountid error");
            else if (page == "ds")
                reply = act == "gethost" ? Ok(new { accountid = st.Account.accountid, host = "localhost:" + ctx.Connection.LocalPort, clienthost = "", updateurl = "" }) : Err("parm error");
            else if (page == "login" && act == "login")
                lock (st.Lock)
                {
                    int.TryParse(i["status"], out int status);
                    object data = st.Login(i["username"], i["password"], status, i["devicetoken"], ctx.Connection.RemoteIpAddress?.ToString(), out string error);
                    reply = error == null ? Ok(data) : Err(error);
                }
            else if (page == "synch") reply = await Synch(st, i, ctx.RequestAborted);
            else
                lock (st.Lock)
                {
                    string error = st.Auth(L(i["operatorid"]), L(i["sid"]), false, out Operator op);
                    reply = error != null ? Err(error) : Handle(st, op, page + "/" + act, i);
                }
            await Send(ctx, reply, zip);
        }

        static List<T> Paged<T>(IEnumerable<T> items, Func<T, long> key, Input i)
        {
            long begin = L(i["beginticks"]), end = L(i["endticks"]), max = L(i["maxcount"]);
            return items.Where(x => key(x) > begin && (end <= 0 || key(x) <= end)).OrderBy(key).Take(max > 0 ? (int)max : 1000).ToList();
        }

        /// <summary>Everything after the marks; held up to HoldSeconds while there is nothing new. Marks come back raised or unchanged.</summary>
        static async Task<Answer> Synch(Store st, Input i, CancellationToken ct)
        {
            long sticks = L(i["sticks"]), mticks = L(i["mticks"]), tticks = L(i["tticks"]), oticks = L(i["oticks"]);
            var deadline = DateTime.UtcNow.AddSeconds(HoldSeconds);
            while (true)
            {
                Task wait;
                lock (st.Lock)
                {
                    string error = st.Auth(L(i["operatorid"]), L(i["sid"]), true, out Operator op);
                    if (error != null) return Err(error);
                    var ss = st.Sessions.Where(s => s.sessionticks > sticks).OrderBy(s => s.sessionticks).ToList();
                    var ms = st.Msgs.Where(m => m.ticks > mticks).ToList();
                    var ts = st.Tracks.Where(t => t.ticks > tticks).ToList();
                    long ot = st.Data.operators.Max(o => o.ticks);
                    if (ss.Count + ms.Count + ts.Count > 0 || ot > oticks || DateTime.UtcNow >= deadline || ct.IsCancellationRequested)
                        return Ok(new
                        {
                            ticks = st.Tick(), sticks = ss.Count > 0 ? ss[^1].sessionticks : sticks, mticks = ms.Count > 0 ? ms[^1].ticks : mticks,
                            tticks = ts.Count > 0 ? ts[^1].ticks : tticks, oticks = Math.Max(ot, oticks), sessions = ss, msgs = ms, tracks = ts
                        });
                    wait = st.Changed;
                }
                var left = deadline - DateTime.UtcNow;
                if (left > TimeSpan.Zero) await Task.WhenAny(wait, Task.Delay(left, ct));
            }
        }

        static Answer Handle(Store st, Operator op, string what, Input i)
        {
            string error = null;
            long sid = L(i["sessionid"]);
            switch (what)
            {
                case "login/changestatus":
                    long status = L(i["status"]);
                    if (status < 1 || status > 4) return Err("parm error");
                    st.SetStatus(op, (int)status);
                    return Ok(null);
                case "loadcache/loadsessions": return Ok(Paged(st.Sessions, s => s.sessionticks, i));
                case "loadcache/loadmsgs": return Ok(Paged(st.Msgs.Where(m => m.temp == 0), m => m.ticks, i));
                case "loadcache/loadtracks": return Ok(Paged(st.Tracks, t => t.ticks, i));
                case "loadcache/getsession":
                    var session = st.Find(sid);
                    return session == null ? Err("sessionid error") : Ok(session);
                case "oaction/sendmsg":
                    error = st.SendMsg(op, sid, i["clientmsgid"], i["content"], (int)L(i["contenttype"]), out Msg m);
                    return error == null ? Ok(m) : Err(error);
                case "oaction/accepttransferchat":
                case "oaction/rejecttransferchat":
                    var ids = (i["sessionids"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
                    if (ids.Length == 0) return Err("parm error");
                    foreach (string id in ids) error = error ?? st.Act(op, what.Substring(8), L(id), 0, null);
                    return error == null ? Ok(null) : Err(error);
                case "oaction/resetdevicetoken":
                    op.devicetoken = i["devicetoken"] ?? "";
                    return Ok(null);
                case "uploadfile/sendimage":
                    if (i.File == null || st.Find(sid) == null) return Err(i.File == null ? "parm error" : "sessionid error");
                    string image = st.SaveFile("temps", i.FileName, i.File);
                    error = st.SendMsg(op, sid, i["clientmsgid"], Store.Enc(image), 1, out m);
                    return error == null ? Ok(m, image) : Err(error);
                case "setting/editavatar":
                    if (i.File == null) return Err("parm error");
                    op.avatar = st.SaveFile("avatars", i.FileName, i.File);
                    Changed(st, op);
                    return Ok(null, op.avatar);
                case "setting/editname":
                    string name = (i["operatorname"] ?? "").Trim();
                    if (name.Length == 0) return Err("parm error");
                    if (st.Data.operators.Any(o => o != op && string.Equals(o.operatorname, name, StringComparison.OrdinalIgnoreCase))) return Err("name error");
                    op.operatorname = name;
                    Changed(st, op);
                    return Ok(null);
                case "setting/updateselfcard":
                    foreach (string f in CardFields.Where(f => i[f] != null)) typeof(Operator).GetField(f).SetValue(op, i[f]);
                    Changed(st, op);
                    return Ok(null);
                case "setting/editpwd":
                    if (i["oldpwd"] != op.password) return Err("pwd error");
                    if (string.IsNullOrEmpty(i["newpwd"])) return Err("parm error");
                    op.password = i["newpwd"];
                    return Ok(null);
                case "reply/loadselfreply":
                case "reply/synchreply":
                    Func<long, bool> mine = what == "reply/synchreply" ? o => o == L(i["ownerid"]) && (o == 0 || o == op.operatorid) : o => o == 0 || o == op.operatorid;
                    return Ok(new { ReplyTypeList = st.Data.replytypes.Where(t => mine(t.ownerid)), ReplyItemList = st.Data.replies.Where(r => mine(r.ownerid)) });
                default:
                    if (!what.StartsWith("oaction/")) return Err("parm error");
                    error = st.Act(op, what.Substring(8), sid, L(i["targetoperatorid"]), i["remark"]);
                    return error == null ? Ok(null) : Err(error);
            }
        }

        static void Changed(Store st, Operator op) { op.ticks = st.Tick(); st.Bump(); }

        // ---- the visitor's side: plain JSON (or form) endpoints ----

        static async Task Open(HttpContext ctx, Store st)
        {
            var i = await Read(ctx.Request);
            Session s;
            lock (st.Lock) s = st.Open(i["name"], i["pageurl"], i["pagetitle"], ctx.Connection.RemoteIpAddress?.ToString(), ctx.Request.Headers.UserAgent.ToString(), i["chat"] != "false");
            await Send(ctx, Ok(new { s.sessionid, s.visitorid }));
        }

        static async Task Visitor(HttpContext ctx, Store st)
        {
            long sid = L((string)ctx.GetRouteValue("sid"));
            string kind = (string)ctx.GetRouteValue("kind"), error = null;
            var i = await Read(ctx.Request);
            string host = ctx.Request.Scheme + "://" + ctx.Request.Host;
            object data = null;
            lock (st.Lock)
            {
                if (kind == "leave") error = st.Leave(sid);
                else if (kind == "rate") error = st.Rate(sid, i["score"] ?? "1", i["remark"]);
                else
                {
                    string file = i.File == null ? null : st.SaveFile("temps", i.FileName, i.File), content = null, other = null;
                    int type = 0; // contenttype: 0 text, 1 image, 2 file, 4 voice, 5 video, 6 link, 8 card
                    switch (kind)
                    {
                        case "text": content = i["text"]; break;
                        case "image": type = 1; content = file; break;
                        case "voice": type = 4; content = file; break;
                        case "file":
                            type = 2;
                            content = file;
                            other = (i.FileName ?? "file").Replace(",", " ") + "," + (i.File == null ? 0 : i.File.Length);
                            break;
                        case "video":
                            type = 5;
                            if (file != null) content = JsonConvert.SerializeObject(new { image = host + "/Web/faces/qq/0.png", video = host + "/Account/" + st.Account.accountid + "/files/temps/" + file });
                            break;
                        case "card":
                            type = 8;
                            if (i["title"] != null) content = JsonConvert.SerializeObject(new { Title = i["title"], Imgurl = i["imgurl"] ?? "" });
                            break;
                        case "link":
                            type = 6;
                            if (i["url"] != null) content = JsonConvert.SerializeObject(new { Url = i["url"], Title = i["title"] ?? "", Description = i["description"] ?? "", Imgurl = i["imgurl"] ?? "" });
                            break;
                        default: error = "kind error"; break;
                    }
                    if (error == null && string.IsNullOrEmpty(content)) error = "parm error";
                    if (error == null) data = st.VisitorSay(sid, type, Store.Enc(content), other, out error);
                }
            }
            await Send(ctx, error == null ? Ok(data) : Err(error));
        }

        // ---- read-outs for tests ----

        static IResult SessionState(Store st, long sid)
        {
            lock (st.Lock)
            {
                var s = st.Find(sid);
                if (s == null) return Results.NotFound();
                var jo = JObject.FromObject(s);
                jo["messages"] = new JArray(st.Msgs.Where(m => m.sessionid == sid).Select(m =>
                {
                    var j = JObject.FromObject(m);
                    j["text"] = HttpUtility.UrlDecode(m.content ?? "");
                    return j;
                }));
                return Results.Text(jo.ToString(), "application/json");
            }
        }

        static IResult OperatorState(Store st, long id)
        {
            lock (st.Lock)
            {
                var op = st.Op(id);
                if (op == null) return Results.NotFound();
                var jo = JObject.FromObject(op);
                jo["password"] = op.password;
                jo["sid"] = op.sid;
                jo["online"] = st.Online(op);
                jo["devicetoken"] = op.devicetoken;
                return Results.Text(jo.ToString(), "application/json");
            }
        }
    }
}
