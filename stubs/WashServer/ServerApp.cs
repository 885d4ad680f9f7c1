// Replacement for the car-wash backend, the two map web services, the card-payment page and the push channel
// that 002 talks to: plain http (default http://localhost:7802), state in memory, seeded from seed.json.
// Routes: the backend under /api/ (paths as ServiceUrls writes them), Google's /maps/api/..., the payment page
// /webpay/{orderId}, the push channel /push/{token}/next, the washer's side /washer/{washerId}/..., and /test/....
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WashServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServerApp.Create(args.Length > 0 ? args[0] : ServerApp.DefaultUrl, args.Length > 1 ? args[1] : null).Run();
        }
    }

    /// <summary>A handler's answer other than a plain 200 JSON object.</summary>
    public class Reply
    {
        public int Code = 200;
        public object Body;
        public string Location, Html, ContentType;
        public byte[] Bytes;
        public static Reply Fail(int code, string message) { return new Reply { Code = code, Body = new { success = false, error = new { message } } }; }
    }

    /// <summary>One request as the handlers see it: route values, query, body.</summary>
    public class Call
    {
        public HttpContext Ctx;
        public byte[] Raw;
        JObject body;
        public string R(string k) { return Ctx.Request.RouteValues[k]?.ToString(); }
        public string Q(string k) { return Ctx.Request.Query[k].ToString(); }
        public int QInt(string k, int dflt) { return int.TryParse(Q(k), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : dflt; }
        public string Base { get { return Ctx.Request.Scheme + "://" + Ctx.Request.Host; } }
        public JObject Body
        {
            get
            {
                if (body != null) return body;
                try
                {
                    using (var r = new JsonTextReader(new StreamReader(new MemoryStream(Raw))) { DateParseHandling = DateParseHandling.None })
                        body = JToken.ReadFrom(r) as JObject;
                }
                catch (Exception) { }
                return body = body ?? new JObject();
            }
        }
    }

    public static class ServerApp
    {
        public const string DefaultUrl = "http://localhost:7802";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static WebApplication Create(string url, string seedPath = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(url ?? DefaultUrl);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var seed = JObject.Parse(File.ReadAllText(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json")));
            var s = new Store(seed);
            MapBackend(app, s);
            MapMaps(app, s);
            MapPaymentAndPush(app, s);
            MapWasher(app, s);
            return app;
        }

        static void Map(WebApplication app, Store s, string verb, string pattern, Func<Call, object> handler)
        {
            app.MapMethods(pattern, new[] { verb }, (RequestDelegate)(async c =>
            {
                var ms = new MemoryStream();
                await c.Request.Body.CopyToAsync(ms);
                var call = new Call { Ctx = c, Raw = ms.ToArray() };
                object res;
                lock (s.Gate) res = handler(call);
                await Write(c, res as Reply ?? new Reply { Body = res });
            }));
        }

        static async Task Write(HttpContext c, Reply r)
        {
            c.Response.StatusCode = r.Code;
            if (r.Location != null) c.Response.Headers["Location"] = r.Location;
            if (r.Bytes != null) { c.Response.ContentType = r.ContentType; await c.Response.Body.WriteAsync(r.Bytes); return; }
            if (r.Html != null) { c.Response.ContentType = "text/html; charset=utf-8"; await c.Response.WriteAsync(r.Html); return; }
            if (r.Body == null) return;
            c.Response.ContentType = "application/json; charset=utf-8";
            await c.Response.WriteAsync(JsonConvert.SerializeObject(r.Body));
        }

        static string UtcClock() { return DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss", Inv); }

        static object Page(IEnumerable<JObject> all, Call c, int dfltSize)
        {
            var text = c.Q("searchText").Trim();
            int page = Math.Max(1, c.QInt("page", 1)), size = Math.Max(1, c.QInt("size", dfltSize));
            var hits = all.Where(x => text == "" || ((string)x["name"]).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            return new { success = true, total = hits.Count, page, items = hits.Skip((page - 1) * size).Take(size) };
        }

        static JObject Find(Store s, Call c, out Reply fail)
        {
            fail = null;
            if (s.Orders.TryGetValue(c.R("oid"), out var o)) return o;
            fail = Reply.Fail(404, "orden desconocida");
            return null;
        }

        // ---- the backend (ServiceUrls' UrlBase ".../api/") ----
        static void MapBackend(WebApplication app, Store s)
        {
            Map(app, s, "GET", "/api/userinfo/{uid}", c =>
                s.Users.TryGetValue(c.R("uid"), out var u) ? new { success = true, data = u } : (object)Reply.Fail(404, "usuario desconocido"));
            Map(app, s, "POST", "/api/userinfo/{uid}", c =>
            {
                var uid = c.R("uid");
                if (!s.Users.TryGetValue(uid, out var u)) s.Users[uid] = u = new JObject { ["_id"] = uid };
                foreach (var p in c.Body.Properties().Where(p => p.Name != "_id" && p.Value.Type != JTokenType.Null)) u[p.Name] = p.Value;
                return new { success = true, data = u };
            });
            Map(app, s, "POST", "/api/register_user/c/{uid}", c =>
            {
                var uid = c.R("uid");
                var u = new JObject { ["_id"] = uid, ["name"] = "", ["lastname"] = "", ["email"] = "", ["phoneNumber"] = "", ["picture"] = "",
                    ["remainingDiscountMins"] = 0, ["discountRate"] = 0 };
                if (s.Users.TryGetValue(uid, out var old)) u.Merge(old);
                foreach (var p in c.Body.Properties().Where(p => p.Name != "_id" && p.Value.Type != JTokenType.Null)) u[p.Name] = p.Value;
                s.Users[uid] = u;
                return new { success = true, data = u };
            });
            Map(app, s, "POST", "/api/push_token", c =>
            {
                string token = (string)c.Body["_token"], uid = (string)c.Body["cuid"];
                if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(uid)) return Reply.Fail(400, "falta _token o cuid");
                foreach (var l in s.Tokens.Values) l.Remove(token);
                var mine = s.Tokens.TryGetValue(uid, out var t) ? t : s.Tokens[uid] = new List<string>();
                mine.Add(token);
                return new { success = true };
            });

            // cars
            Map(app, s, "GET", "/api/userinfo/{uid}/cars", c => new { success = true, data = s.ListOf(s.Cars, c.R("uid")) });
            Map(app, s, "POST", "/api/userinfo/{uid}/add_car", c =>
            {
                var b = c.Body;
                var brand = s.Brands.FirstOrDefault(x => (string)x["_id"] == (string)b["brandId"]);
                var model = s.Model((string)b["modelId"]);
                if (brand == null || model == null || !brand["models"].Contains(model)) return Reply.Fail(400, "marca o modelo desconocido");
                if (string.IsNullOrWhiteSpace((string)b["plate"])) return Reply.Fail(400, "falta la patente");
                var car = new JObject
                {
                    ["_id"] = s.NewId("car"), ["userId"] = c.R("uid"), ["created_at"] = DateTimeOffset.Now.ToString("o", Inv),
                    ["brandId"] = brand["_id"], ["brand"] = brand["name"], ["modelId"] = model["_id"], ["model"] = model["name"],
                    ["categoryId"] = model["categoryId"], ["color"] = b["color"], ["plate"] = b["plate"]
                };
                s.ListOf(s.Cars, c.R("uid")).Add(car);
                return new JObject { ["success"] = true, ["_id"] = car["_id"], ["data"] = car };
            });
            Map(app, s, "DELETE", "/api/userinfo/{uid}/car/{id}", c =>
                s.ListOf(s.Cars, c.R("uid")).RemoveAll(x => (string)x["_id"] == c.R("id")) > 0 ? new { success = true } : (object)Reply.Fail(404, "auto desconocido"));

            // addresses
            Map(app, s, "GET", "/api/userinfo/{uid}/address", c => new { success = true, data = s.ListOf(s.Addresses, c.R("uid")) });
            Map(app, s, "POST", "/api/userinfo/{uid}/add_address", c =>
            {
                var b = c.Body;
                var text = (string)b["address"];
                if (string.IsNullOrWhiteSpace(text) || !text.Contains(',')) return Reply.Fail(400, "la dirección debe ser \"calle, comuna\"");
                if (!(b["lat"]?.Type is JTokenType.Float or JTokenType.Integer) || !(b["lon"]?.Type is JTokenType.Float or JTokenType.Integer))
                    return Reply.Fail(400, "faltan lat y lon");
                var a = new JObject { ["_id"] = s.NewId("adr") };
                foreach (var k in new[] { "name", "address", "lat", "lon", "floor", "parking", "type", "refer" }) a[k] = b[k];
                s.ListOf(s.Addresses, c.R("uid")).Add(a);
                return new JObject { ["success"] = true, ["_id"] = a["_id"], ["data"] = a };
            });
            Map(app, s, "DELETE", "/api/userinfo/{uid}/address/{id}", c =>
                s.ListOf(s.Addresses, c.R("uid")).RemoveAll(x => (string)x["_id"] == c.R("id")) > 0 ? new { success = true } : (object)Reply.Fail(404, "dirección desconocida"));

            // catalogue
            Map(app, s, "GET", "/api/car_info/type", c => new { success = true, items = s.Seed["categories"] });
            Map(app, s, "GET", "/api/car_info/brand", c => Page(s.Brands.Select(b => new JObject { ["_id"] = b["_id"], ["name"] = b["name"] }), c, 10));
            Map(app, s, "GET", "/api/car_info/brand/{id}/model", c =>
            {
                var brand = s.Brands.FirstOrDefault(x => (string)x["_id"] == c.R("id"));
                return brand == null ? Reply.Fail(404, "marca desconocida") : Page(brand["models"].Cast<JObject>(), c, 10);
            });
            Map(app, s, "GET", "/api/services", c =>
            {
                var cat = c.Q("categoryId");
                if (s.Seed["services"][cat] == null) return Reply.Fail(404, "categoría desconocida");
                return new { success = true, data = s.Services(cat).Select(x => { var y = (JObject)x.DeepClone(); y["serviceId"] = x["_id"]; y["categoryId"] = cat; return y; }) };
            });

            // orders
            Map(app, s, "POST", "/api/create_order", c =>
            {
                var o = s.CreateOrder(c.Body, out var error);
                if (o == null) return Reply.Fail(400, error);
                s.Push(o, "created", c.Base);
                return new { success = true, orderId = o["_id"], data = new { items = new[] { new { success = true, _id = o["_id"], status = o["status"] } }, nextitems = new object[0] }, time = UtcClock() };
            });
            Map(app, s, "GET", "/api/order/{oid}/detail", c => Find(s, c, out var f) is JObject o ? s.Detail(o) : f);
            foreach (var path in new[] { "annul_order", "cancel_order" })
                Map(app, s, "POST", "/api/order/{oid}/" + path, c =>
                {
                    if (!(Find(s, c, out var f) is JObject o)) return f;
                    if ((int)o["status"] >= Status.Incoming) return Reply.Fail(409, "el lavador ya va en camino");
                    o["status"] = Status.Annulled;
                    s.Push(o, "annulled", c.Base);
                    return new { success = true, _id = o["_id"], status = o["status"] };
                });
            Map(app, s, "GET", "/api/order/{oid}/get_payment_status", c =>
            {
                if (!(Find(s, c, out var f) is JObject o)) return f;
                var pay = (string)o["payment"];
                return new { success = pay == "paid" || pay == "cash", data = new { amount = o["amount"], currency = o["currency"], status = pay, payMethod = o["payMethod"] } };
            });
            Map(app, s, "POST", "/api/order/{oid}/payment/confirmCash", c =>
            {
                if (!(Find(s, c, out var f) is JObject o)) return f;
                if ((string)o["payMethod"] != "CASH") return Reply.Fail(409, "la orden se paga con tarjeta");
                if ((int)o["status"] < Status.Accepted || (int)o["status"] == Status.Annulled) return Reply.Fail(409, "la orden no ha sido aceptada");
                o["payment"] = "cash";
                s.Push(o, "payment", c.Base);
                return new { success = true, _id = o["_id"], payment = o["payment"] };
            });
            Map(app, s, "POST", "/api/order/{oid}/washer_qualification", c =>
            {
                if (!(Find(s, c, out var f) is JObject o)) return f;
                if ((int)o["status"] != Status.Finished) return Reply.Fail(409, "la orden no ha terminado");
                int value = (int?)c.Body["value"] ?? 0;
                if (value < 1 || value > 5) return Reply.Fail(400, "la calificación va de 1 a 5");
                o["qualification"] = new JObject { ["value"] = value, ["commentary"] = c.Body["commentary"] };
                return new { success = true };
            });

            // history
            Map(app, s, "GET", "/api/userinfo/{uid}/orders", c =>
            {
                int tz = c.QInt("timezoneOffset", 0), page = Math.Max(1, c.QInt("page", 1));
                var mine = s.OrdersOf(c.R("uid")).OrderByDescending(Store.WashTime).ToList();
                var items = mine.Where(o => (int)o["status"] == Status.Finished).Skip((page - 1) * 10).Take(10).Select(o => s.HistoryItem(o, tz));
                var next = mine.Where(Store.Upcoming).Select(o => s.HistoryItem(o, tz));
                return new { success = true, data = new { items, nextitems = next }, time = UtcClock() };
            });
            Map(app, s, "GET", "/api/userinfo/{uid}/orders/nextCloser", c =>
            {
                var next = s.OrdersOf(c.R("uid")).Where(Store.Upcoming).OrderBy(Store.WashTime).Take(1).Select(o => s.HistoryItem(o, c.QInt("timezoneOffset", 0)));
                return new { success = true, data = new { items = next, nextitems = new object[0] }, time = UtcClock() };
            });
            Map(app, s, "GET", "/api/userinfo/{uid}/orders/{oid}/servicePhotos", c =>
            {
                if (!(Find(s, c, out var f) is JObject o)) return f;
                if ((string)o["clientId"] != c.R("uid")) return Reply.Fail(404, "orden desconocida");
                return new { success = true, data = new { items = o["photos"], nextitems = new object[0] }, time = UtcClock() };
            });

            // misc
            Map(app, s, "GET", "/api/ServerTime", c => new { success = true, time = UtcClock(), hours = s.Seed["hours"] });
            Map(app, s, "GET", "/api/washer/{wid}/getGeo", c =>
            {
                var w = s.Washer(c.R("wid"));
                if (w == null) return Reply.Fail(404, "lavador desconocido");
                return new { success = true, data = new { _id = w["_id"], name = w["name"], lastname = w["lastname"], picture = w["picture"], geo = w["geo"] } };
            });
            Map(app, s, "POST", "/api/washer/availability", c =>
            {
                if (!Geo.TryGeo(c.Body["location"], out var lat, out var lon)) return Reply.Fail(400, "falta location");
                var busy = s.Orders.Values.Where(o => (int)o["status"] >= Status.Accepted && (int)o["status"] < Status.Finished).Select(o => (string)o["washerId"]).ToList();
                bool free = s.Users.Values.Any(u => (bool?)u["washer"] == true && !busy.Contains((string)u["_id"]));
                return new { success = s.Covered(lat, lon) && free, inside_range = s.Covered(lat, lon), washers_free = free };
            });
            Map(app, s, "GET", "/api/inside_range", c =>
            {
                bool ok = double.TryParse(c.Q("latitude"), NumberStyles.Float, Inv, out var lat) & double.TryParse(c.Q("longitude"), NumberStyles.Float, Inv, out var lon);
                return ok ? new { success = true, inside_range = s.Covered(lat, lon) } : (object)Reply.Fail(400, "latitude y longitude");
            });
            Map(app, s, "GET", "/api/region/get_info", c => new { success = true, data = s.Seed["coverage"].Cast<JArray>().Select(Geo.RingText) });
        }

        // ---- Google Directions and Places ----
        static void MapMaps(WebApplication app, Store s)
        {
            // Unlike Google's Directions service, which routes along roads and accepts addresses,
            // this stub takes only "lat,lng" text for origin and destination (anything else gives
            // INVALID_REQUEST with no routes). It answers with a single straight-line leg: the
            // distance is the great-circle distance from Geo.Km, and the duration comes from
            // Geo.Minutes at 30 km/h. Both the step polyline and the overview polyline encode just
            // the two end points, so a 6 km pair gives "6.0 km" and "12 min".
            Map(app, s, "GET", "/maps/api/directions/json", c =>
            {
                if (!Geo.TryPoint(c.Q("origin"), out var lat1, out var lng1) || !Geo.TryPoint(c.Q("destination"), out var lat2, out var lng2))
                    return new { status = "INVALID_REQUEST", routes = new object[0] };
                double km = Geo.Km(lat1, lng1, lat2, lng2);
                int min = Geo.Minutes(km);
                var start = new { lat = lat1, lng = lng1 };
                var end = new { lat = lat2, lng = lng2 };
                var leg = new
                {
                    distance = new { text = km.ToString("0.0", Inv) + " km", value = (int)Math.Round(km * 1000) },
                    duration = new { text = min + " min", value = min * 60 },
                    start_location = start, end_location = end, start_address = c.Q("origin"), end_address = c.Q("destination"),
                    steps = new[] { new { start_location = start, end_location = end, polyline = new { points = Geo.Encode(new[] { (lat1, lng1), (lat2, lng2) }) } } }
                };
                return new
                {
                    status = "OK", geocoded_waypoints = new object[0],
                    routes = new[] { new { summary = "línea recta", legs = new[] { leg }, overview_polyline = new { points = Geo.Encode(new[] { (lat1, lng1), (lat2, lng2) }) } } }
                };
            });
            Map(app, s, "GET", "/maps/api/place/details/json", c =>
            {
                // Google looks a place id up in its own data; here the id itself carries
                // "address|lat|lng" as minted by Geo.PlaceId in the autocomplete handler. So only
                // ids made by this stub resolve, and any other id gives NOT_FOUND. The address
                // components are guessed from the comma-separated pieces of the address, not
                // looked up.
                var r = Geo.PlaceDetails(c.Q("placeid") != "" ? c.Q("placeid") : c.Q("place_id"));
                return r == null ? new JObject { ["status"] = "NOT_FOUND" } : new JObject { ["status"] = "OK", ["result"] = r };
            });
            Map(app, s, "GET", "/maps/api/place/autocomplete/json", c =>
            {
                // Google searches its whole place database; this stub searches only the seed's
                // places and the addresses users have saved. It matches by case-insensitive
                // substring of the address, keeps the first entry of each duplicate address and
                // returns at most five hits. An empty input gives ZERO_RESULTS without searching.
                var input = c.Q("input").Trim();
                var known = s.Seed["places"].Select(p => ((string)p["address"], (double)p["lat"], (double)p["lng"]))
                    .Concat(s.Addresses.Values.SelectMany(l => l).Where(a => a["lat"] != null && a["lon"] != null)
                        .Select(a => ((string)a["address"], (double)a["lat"], (double)a["lon"])))
                    .GroupBy(p => p.Item1).Select(g => g.First());
                var hits = input == "" ? new List<(string, double, double)>() : known.Where(p => p.Item1 != null && p.Item1.IndexOf(input, StringComparison.OrdinalIgnoreCase) >= 0).Take(5).ToList();
                var preds = hits.Select(p => new
                {
                    description = p.Item1, place_id = Geo.PlaceId(p.Item1, p.Item2, p.Item3),
                    structured_formatting = new { main_text = p.Item1.Split(',')[0].Trim(), secondary_text = string.Join(",", p.Item1.Split(',').Skip(1)).Trim() }
                });
                return new { status = hits.Count > 0 ? "OK" : "ZERO_RESULTS", predictions = preds };
            });
        }

        // ---- card-payment page, push channel, test hook ----
        static void MapPaymentAndPush(WebApplication app, Store s)
        {
            // The card-payment stand-in answers unpaid: it ends on .../failure (or .../cancel for an annulled order);
            // only POST /test/orders/{oid}/paid turns it to .../success.
            Map(app, s, "GET", "/webpay/{oid}", c =>
            {
                if (!(Find(s, c, out var f) is JObject o)) return f;
                // No card form is shown, unlike a real card-payment page: the GET redirects at
                // once with a 302 to the ending page. On the failure path it also marks the order
                // "failed" and pushes a payment event. That push happens only on the first visit,
                // since later visits already see "failed".
                string end = (int)o["status"] == Status.Annulled ? "cancel" : (string)o["payment"] == "paid" ? "success" : "failure";
                if (end == "failure" && (string)o["payment"] != "failed")
                {
                    o["payment"] = "failed";
                    s.Push(o, "payment", c.Base);
                }
                return new Reply { Code = 302, Location = c.Base + "/webpay/" + o["_id"] + "/" + end };
            });
            foreach (var end in new[] { "failure", "cancel", "success" })
                Map(app, s, "GET", "/webpay/{oid}/" + end, c => new Reply
                {
                    Html = "<!DOCTYPE html><html><body><h1>Webpay</h1><p>Orden " + System.Net.WebUtility.HtmlEncode(c.R("oid")) + ": " +
                        (end == "success" ? "pago aprobado" : end == "cancel" ? "pago anulado" : "pago rechazado") + "</p></body></html>"
                });
            Map(app, s, "POST", "/test/orders/{oid}/paid", c =>
            {
                if (!(Find(s, c, out var f) is JObject o)) return f;
                o["payment"] = "paid";
                s.Push(o, "payment", c.Base);
                return new { success = true, _id = o["_id"], payment = o["payment"] };
            });
            app.MapGet("/push/{token}/next", (RequestDelegate)(async c =>
            {
                int secs = int.TryParse(c.Request.Query["timeout"], out var t) ? Math.Clamp(t, 0, 120) : 25;
                var msg = await s.Box(c.Request.RouteValues["token"].ToString()).Next(TimeSpan.FromSeconds(secs), c.RequestAborted);
                await Write(c, msg == null ? new Reply { Code = 204 } : new Reply { Body = msg });
            }));
            Map(app, s, "GET", "/files/{id}", c => s.Files.TryGetValue(c.R("id"), out var file)
                ? new Reply { Bytes = file.data, ContentType = file.type } : Reply.Fail(404, "archivo desconocido"));
        }

        // ---- the washer's side ----
        static void MapWasher(WebApplication app, Store s)
        {
            Func<Call, (JObject w, JObject o, Reply fail)> mine = c =>
            {
                var w = s.Washer(c.R("wid"));
                if (w == null) return (null, null, Reply.Fail(404, "lavador desconocido"));
                if (c.R("oid") == null) return (w, null, null);
                if (!(Find(s, c, out var f) is JObject o)) return (w, null, f);
                return (w, o, null);
            };
            Map(app, s, "GET", "/washer/{wid}/orders", c =>
            {
                var (w, _, fail) = mine(c);
                if (fail != null) return fail;
                var open = s.Orders.Values.Where(o => (int)o["status"] == Status.Searching ||
                    ((string)o["washerId"] == c.R("wid") && (int)o["status"] != Status.Annulled && (int)o["status"] < Status.Finished));
                return new { success = true, data = open.Select(s.Detail) };
            });
            Map(app, s, "POST", "/washer/{wid}/orders/{oid}/accept", c =>
            {
                var (w, o, fail) = mine(c);
                if (fail != null) return fail;
                if ((int)o["status"] != Status.Searching) return Reply.Fail(409, "la orden no está buscando lavador");
                o["status"] = Status.Accepted;
                o["washerId"] = w["_id"];
                o["accepted_at"] = DateTimeOffset.Now.ToString("o", Inv);
                return new { success = true, push = s.Push(o, "accepted", c.Base) };
            });
            Map(app, s, "POST", "/washer/{wid}/orders/{oid}/status/{n:int}", c =>
            {
                var (w, o, fail) = mine(c);
                if (fail != null) return fail;
                int n = int.Parse(c.R("n"), Inv), now = (int)o["status"];
                if ((string)o["washerId"] != c.R("wid")) return Reply.Fail(409, "la orden es de otro lavador");
                if (now < Status.Accepted) return Reply.Fail(409, "la orden no está aceptada (estado " + now + ")");
                if (n < Status.Incoming || n > Status.Finished || n <= now) return Reply.Fail(409, "estado " + n + " no sigue a " + now);
                o["status"] = n;
                return new { success = true, push = s.Push(o, "status", c.Base) };
            });
            Map(app, s, "POST", "/washer/{wid}/position", c =>
            {
                var (w, _, fail) = mine(c);
                if (fail != null) return fail;
                if (!Geo.TryGeo(c.Body, out var lat, out var lon)) return Reply.Fail(400, "latitude y longitude");
                w["geo"] = new JObject { ["Latitude"] = lat, ["Longitude"] = lon };
                var pushes = s.Orders.Values.Where(o => (string)o["washerId"] == c.R("wid") && (int)o["status"] >= Status.Incoming && (int)o["status"] < Status.Finished)
                    .ToList().Select(o => s.Push(o, "position", c.Base)).ToList();
                return new { success = true, geo = w["geo"], pushes };
            });
            Map(app, s, "POST", "/washer/{wid}/orders/{oid}/photos", c =>
            {
                var (w, o, fail) = mine(c);
                if (fail != null) return fail;
                if ((string)o["washerId"] != c.R("wid")) return Reply.Fail(409, "la orden es de otro lavador");
                var type = c.Ctx.Request.ContentType ?? "";
                var id = s.NewId("ph");
                string url;
                if (type.StartsWith("image/")) { s.Files[id] = (type, c.Raw); url = c.Base + "/files/" + id; }
                else if (!string.IsNullOrWhiteSpace((string)c.Body["downloadURL"])) url = (string)c.Body["downloadURL"];
                else return Reply.Fail(400, "mande una imagen (Content-Type: image/...) o {\"downloadURL\": ...}");
                var photo = new JObject { ["_id"] = id, ["created_at"] = DateTimeOffset.Now.ToString("o", Inv), ["downloadURL"] = url, ["imageRef"] = "orders/" + o["_id"] + "/" + id, ["status"] = o["status"] };
                ((JArray)o["photos"]).Add(photo);
                return new { success = true, data = photo, push = s.Push(o, "photo", c.Base) };
            });
        }
    }
}
