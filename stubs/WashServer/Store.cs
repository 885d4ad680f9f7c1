// Replacement for the car-wash backend, the two map web services, the card-payment page and the push channel
// that 002 talks to: the in-memory state (per user id), seeded from seed.json, the order rules and the push queues.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace WashServer
{
    /// <summary>Order statuses: 1 searching a washer, 2 annulled, 5 accepted by a washer (waiting for payment),
    /// 6 washer on the way, 7 arrived, 8 about to start, 9 washing, 10 wash done (photos), 11 finished.</summary>
    public static class Status
    {
        public const int Searching = 1, Annulled = 2, Accepted = 5, Incoming = 6, Finished = 11;
    }

    public class Store
    {
        public readonly object Gate = new object();
        public readonly JObject Seed;
        public readonly Dictionary<string, JObject> Users = new Dictionary<string, JObject>();
        public readonly Dictionary<string, List<JObject>> Cars = new Dictionary<string, List<JObject>>();
        public readonly Dictionary<string, List<JObject>> Addresses = new Dictionary<string, List<JObject>>();
        public readonly Dictionary<string, List<string>> Tokens = new Dictionary<string, List<string>>();
        public readonly Dictionary<string, JObject> Orders = new Dictionary<string, JObject>();
        public readonly Dictionary<string, (string type, byte[] data)> Files = new Dictionary<string, (string, byte[])>();
        readonly ConcurrentDictionary<string, PushBox> boxes = new ConcurrentDictionary<string, PushBox>();
        int counter, orderNumber = 1000, pushSeq;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public Store(JObject seed)
        {
            Seed = seed;
            foreach (JObject w in seed["washers"])
            {
                var u = (JObject)w.DeepClone();
                u["washer"] = true;
                Users[(string)u["_id"]] = u;
            }
        }

        public string NewId(string prefix) { return prefix + (++counter); }

        public List<JObject> ListOf(Dictionary<string, List<JObject>> d, string uid)
        {
            if (!d.TryGetValue(uid, out var l)) d[uid] = l = new List<JObject>();
            return l;
        }

        public IEnumerable<JObject> Brands { get { return Seed["brands"].Cast<JObject>(); } }

        public JObject Model(string id)
        {
            return Brands.SelectMany(b => b["models"].Cast<JObject>()).FirstOrDefault(m => (string)m["_id"] == id);
        }

        public IEnumerable<JObject> Services(string categoryId)
        {
            var l = Seed["services"][categoryId ?? ""] as JArray;
            return (l ?? new JArray()).Cast<JObject>();
        }

        public JObject Service(string id)
        {
            return ((JObject)Seed["services"]).Properties().SelectMany(p => p.Value.Cast<JObject>()).FirstOrDefault(s => (string)s["_id"] == id);
        }

        public bool Covered(double lat, double lon)
        {
            return Seed["coverage"].Cast<JArray>().Any(r => Geo.Inside(r, lat, lon));
        }

        // ---- orders ----

        public JObject CreateOrder(JObject body, out string error)
        {
            error = null;
            var uid = (string)body["clientId"];
            if (string.IsNullOrEmpty(uid) || !Users.ContainsKey(uid)) { error = "cliente desconocido"; return null; }
            if (!Geo.TryGeo(body["geo"], out var lat, out var lon)) { error = "falta la ubicación"; return null; }
            if (!Covered(lat, lon)) { error = "fuera de cobertura"; return null; }
            var ids = (body["servicesIds"] as JArray)?.Select(t => (string)t).ToList() ?? new List<string>();
            if ((string)body["serviceId"] != null && !ids.Contains((string)body["serviceId"])) ids.Insert(0, (string)body["serviceId"]);
            var services = ids.Select(Service).Where(s => s != null).ToList();
            if (!services.Any(s => (string)s["serviceType"] == "primary")) { error = "servicio desconocido"; return null; }
            var o = (JObject)body.DeepClone();
            o["_id"] = NewId("ord");
            o["orderNumber"] = (++orderNumber).ToString(Inv);
            o["status"] = Status.Searching;
            o["washerId"] = null;
            o["geo"] = new JObject { ["_latitude"] = lat, ["_longitude"] = lon };
            o["servicesIds"] = new JArray(services.Select(s => (string)s["_id"]));
            o["amount"] = services.Sum(s => (long)s["price"]);
            o["time_min"] = services.Sum(s => (long)s["time_min"]);
            o["time_max"] = services.Sum(s => (long)s["time_max"]);
            o["currency"] = (string)Seed["currency"];
            o["payment"] = (string)body["payMethod"] == "CASH" ? "cash-pending" : "pending";
            o["photos"] = new JArray();
            o["server_created_at"] = DateTimeOffset.Now.ToString("o", Inv);
            if (o["wash_time"] == null || o["wash_time"].Type == JTokenType.Null) o["wash_time"] = o["server_created_at"];
            Orders[(string)o["_id"]] = o;
            return o;
        }

        /// <summary>The order's wash time; one written without an offset is the order's local time (its timezoneOffset in hours).</summary>
        public static DateTimeOffset WashTime(JObject o)
        {
            if (!DateTime.TryParse((string)o["wash_time"], Inv, DateTimeStyles.RoundtripKind, out var t)) return DateTimeOffset.MinValue;
            return t.Kind == DateTimeKind.Unspecified ? new DateTimeOffset(t, TimeSpan.FromHours((double?)o["timezoneOffset"] ?? 0)) : new DateTimeOffset(t);
        }

        public static string Money(long amount)
        {
            return amount.ToString("#,0", Inv).Replace(',', '.');
        }

        public string EstimatedArrival(JObject o)
        {
            return DateTimeOffset.Now.AddMinutes(MinutesAway(o)).ToString("yyyy-MM-dd'T'HH:mm:sszzz", Inv);
        }

        /// <summary>The washer's drive to the order, until arrived (status 7); 0 without a washer.</summary>
        int MinutesAway(JObject o)
        {
            var w = Washer((string)o["washerId"]);
            return w == null || (int)o["status"] >= 7 ? 0 : Geo.Minutes(Geo.Km((double)w["geo"]["Latitude"], (double)w["geo"]["Longitude"],
                (double)o["geo"]["_latitude"], (double)o["geo"]["_longitude"]));
        }

        /// <summary>When the washer will be at the order: the drive, up to ten minutes more for the traffic.</summary>
        public string ArrivalWindow(JObject o)
        {
            int minutes = MinutesAway(o);
            return minutes + " - " + (minutes + 10) + " Min";
        }

        public JObject Washer(string id)
        {
            return id != null && Users.TryGetValue(id, out var u) && (bool?)u["washer"] == true ? u : null;
        }

        /// <summary>order/{id}/detail: the whole order, its washer and when the washer arrives.</summary>
        public JObject Detail(JObject o)
        {
            var d = (JObject)o.DeepClone();
            d.Remove("photos");
            d["success"] = true;
            d["estimated_arrival"] = EstimatedArrival(o);
            d["vehicleDetail"] = string.Join(" ", new[] { "vehicleBrand", "vehicleModel", "vehicleColor", "vehiclePlate" }
                .Select(k => (string)o[k]).Where(s => !string.IsNullOrEmpty(s)));
            var w = Washer((string)o["washerId"]);
            d["washerName"] = w == null ? null : w["name"] + " " + w["lastname"];
            d["washerPicture"] = w?["picture"];
            return d;
        }

        /// <summary>One row of the history as MyServicesModel reads it.</summary>
        public JObject HistoryItem(JObject o, int timezoneOffset)
        {
            var main = Service(((JArray)o["servicesIds"]).Select(t => (string)t).FirstOrDefault());
            var local = WashTime(o).UtcDateTime.AddHours(timezoneOffset);
            return new JObject
            {
                ["_id"] = o["_id"], ["status"] = o["status"], ["washerId"] = o["washerId"], ["wash_time"] = o["wash_time"],
                ["address"] = o["direction"], ["title"] = main?["name"],
                ["vehicle_title"] = (o["vehicleBrand"] + " " + o["vehicleModel"] + " " + o["vehiclePlate"]).Trim(),
                ["total_pay"] = Money((long)o["amount"]), ["time"] = ((long)o["time_max"]).ToString(Inv),
                ["time_min"] = o["time_min"], ["time_max"] = o["time_max"], ["orderNumber"] = o["orderNumber"],
                ["time_string"] = local.ToString("dd/MM/yyyy HH:mm", Inv), ["paymethod"] = o["payMethod"],
                ["serviceTime"] = o["time_min"] + " - " + o["time_max"] + " min"
            };
        }

        public IEnumerable<JObject> OrdersOf(string uid)
        {
            return Orders.Values.Where(o => (string)o["clientId"] == uid);
        }

        public static bool Upcoming(JObject o)
        {
            int s = (int)o["status"];
            return s == Status.Searching || (s >= Status.Accepted && s < Status.Finished);
        }

        // ---- pushes ----

        /// <summary>Queues an order update for every device token of the order's client (or under the client id
        /// itself while the client has sent none).</summary>
        public JObject Push(JObject o, string ev, string baseUrl)
        {
            var w = Washer((string)o["washerId"]);
            var msg = new JObject
            {
                ["seq"] = ++pushSeq, ["event"] = ev, ["orderId"] = o["_id"], ["status"] = o["status"],
                ["washerId"] = o["washerId"], ["washerName"] = w == null ? null : w["name"] + " " + w["lastname"],
                ["washerPicture"] = w?["picture"], ["washerLat"] = w?["geo"]["Latitude"], ["washerLon"] = w?["geo"]["Longitude"],
                ["paymentUrl"] = baseUrl + "/webpay/" + o["_id"], ["payMethod"] = o["payMethod"], ["payment"] = o["payment"],
                ["amount"] = o["amount"], ["currency"] = o["currency"], ["arrivalWindow"] = ArrivalWindow(o), ["at"] = DateTimeOffset.Now.ToString("o", Inv)
            };
            var uid = (string)o["clientId"];
            var targets = Tokens.TryGetValue(uid, out var t) && t.Count > 0 ? t : new List<string> { uid };
            foreach (var token in targets) Box(token).Add(msg);
            return msg;
        }

        public PushBox Box(string token) { return boxes.GetOrAdd(token, _ => new PushBox()); }
    }

    /// <summary>One device's queue of pushes, read by long-poll.</summary>
    public class PushBox
    {
        readonly ConcurrentQueue<JObject> queue = new ConcurrentQueue<JObject>();
        readonly SemaphoreSlim count = new SemaphoreSlim(0);

        public void Add(JObject msg) { queue.Enqueue(msg); count.Release(); }

        public async Task<JObject> Next(TimeSpan timeout, CancellationToken ct)
        {
            try
            {
                if (!await count.WaitAsync(timeout, ct)) return null;
            }
            catch (OperationCanceledException) { return null; }
            return queue.TryDequeue(out var m) ? m : null;
        }
    }
}
