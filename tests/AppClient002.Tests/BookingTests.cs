/*
 * Runs booking journeys on the real App against an in-process WashServer: washing now or on a
 * schedule, extras, waiting for a washer, relaunches, cancelling, and the prices page. Ready seeds
 * a user, a car and an address through the server's HTTP routes, copies the server's records into
 * Settings and reopens the App. ToReview, Request and Cancel then walk the pages by their labels,
 * and the tests read the resulting orders back from the server. ClockZone pins the phone's clock
 * so that the wash-now and schedule hours are predictable. A few tests build view models directly
 * against a LocalServer to control timing and failures.
 */
using System;
using System.Globalization;
using System.Linq;
using AppClient.Helpers;
using AppClient.Messages;
using FormsHost;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace AppClient002.Tests
{
    /// <summary>Issue 15's jobs on the real App: book a wash now or scheduled, wait for a washer, the prices page.</summary>
    public class BookingTests
    {
        // A registered user with a Toyota Yaris (category A) and an address, logged in and selected as
        // the login, MyCarsPage and MyAddressPage do; the app is reopened on WashRequestPage with the
        // category's services listed.
        static Host Ready(AppFixture f, out string uid, double lat = -33.4263, double lon = -70.6170)
        {
            // A fresh id for each call, with the server's _id values read back, so nothing depends
            // on ids fixed in the seed.
            uid = "u" + Guid.NewGuid().ToString("N");
            f.Post($"api/register_user/c/{uid}", new { _id = uid, phoneNumber = "+56912345678", name = "Ana", lastname = "Rojas", email = "ana@example.com" });
            Settings.ClientId = uid;
            Settings.UserName = "Ana";
            Settings.UserLastName = "Rojas";
            Settings.UserEmail = "ana@example.com";
            Settings.IsLoggedIn = true;
            var car = f.Post($"api/userinfo/{uid}/add_car", new { brandId = "toyota", modelId = "toyota-yaris", color = "Rojo", plate = "AB1234" })["data"];
            var address = f.Post($"api/userinfo/{uid}/add_address", new { name = "Casa", address = "Av. Providencia 1234, Providencia", lat, lon, floor = "", parking = "", type = "Casa", refer = "" })["data"];
            // The ids and texts come from the server's answer, not from the request, so Settings
            // hold what the server stored; the car's category picks the services listed.
            Settings.CarId = Settings.VehicleId = (string)car["_id"];
            Settings.CategoryId = (string)car["categoryId"];
            Settings.BrandCar = (string)car["brand"];
            Settings.ModelCar = (string)car["model"];
            Settings.ColorCar = (string)car["color"];
            Settings.PlateCar = (string)car["plate"];
            Settings.AddressId = (string)address["_id"];
            Settings.Direction = (string)address["address"];
            Settings.DirectionName = (string)address["name"];
            Settings.Latitude = lat;
            Settings.Longitude = lon;
            var h = f.Start();
            // The first service row showing means the category's services have loaded.
            Assert.True(h.WaitFor("[0] Exterior + Interior"), h.Screen());
            return h;
        }

        // The phone's time zone, set so that its clock reads about the hour given (12: inside the
        // wash-now hours); disposing sets the machine's back.
        internal sealed class ClockZone : IDisposable
        {
            /// <summary>
            /// TZ may be unset; restoring a null value removes the variable again.
            /// </summary>
            readonly string old = Environment.GetEnvironmentVariable("TZ");

            public ClockZone(int hour)
            {
                // The offset lies between -12 and 11. With hour 12 at 15:xx UTC: (12 - 15 + 36) %
                // 24 - 12 = -3, giving "Etc/GMT+3". Etc zones invert the sign, so that zone is
                // UTC-3 and reads 12:xx. Only the hour is pinned; minutes follow UTC.
                int offset = (hour - DateTime.UtcNow.Hour + 36) % 24 - 12;
                Set("Etc/GMT" + (offset > 0 ? "-" : "+") + Math.Abs(offset));
            }

            static void Set(string tz)
            {
                Environment.SetEnvironmentVariable("TZ", tz);
                // Both caches are cleared so that the new TZ is read again instead of a local zone
                // kept from before.
                CultureInfo.CurrentCulture.ClearCachedData();
                TimeZoneInfo.ClearCachedData();
            }

            public void Dispose() => Set(old);
        }

        static JObject OnlyOrder(AppFixture f, string uid) =>
            f.Get($"api/userinfo/{uid}/orders/nextCloser")["data"]["items"].Cast<JObject>().Single();

        // From WashRequestPage to the review: the first service, "now" or "schedule", then the extras
        // (the wax if asked) and a note.
        static void ToReview(Host h, string when, bool wax, Action schedule = null)
        {
            h.Row("ServiceListView", 0);
            // when is the button label, "Lavar Ahora" or "Agendar".
            h.Tap(when);
            Assert.True(h.WaitFor("CheckDataPopupPage"), h.Screen());
            h.Tap("Confirmar");
            // The schedule steps run on the schedule page, between the data check and the extras.
            schedule?.Invoke();
            Assert.True(h.WaitFor("ExtraServicePage"), h.Screen());
            if (wax) h.Toggle("extraSwitch1");
            h.Tap("Siguiente");
            // "Ej. Lentes" is the placeholder of the note entry on the second step.
            h.Type("Ej. Lentes", "Lentes en la guantera");
            h.Tap("Siguiente");
            Assert.True(h.WaitFor("ServiceReviewPage"), h.Screen());
        }

        static void Request(Host h, int payment)
        {
            // Index 0 is card and 1 is cash, matching the PaymentMethods order CARD, CASH.
            h.Pick("paymentMethod", payment);
            h.Tap("Confirmar y solicitar");
            Assert.True(h.WaitFor("WaitingPage"), h.Screen());
        }

        static void Cancel(Host h)
        {
            h.Tap("Cancelar Solicitud");
            h.Answer("Ok");
            // The wait ends only when WashRequestPage shows with WaitingPage gone from the screen.
            Assert.True(h.WaitFor(s => s.Contains("WashRequestPage") && !s.Contains("WaitingPage")), h.Screen());
        }

        [Fact]
        public void AWashForNowWithAnExtraReachesTheServerAsAnOrderThatCancelAnnuls()
        {
            using var zone = new ClockZone(12);
            using var f = new AppFixture();
            var h = Ready(f, out var uid);
            ToReview(h, "Lavar Ahora", true);
            // The same 20980 must reach the server as the order's amount.
            Assert.Contains("label: $20.980", h.Screen());
            Request(h, 1);

            var order = OnlyOrder(f, uid);
            Assert.Equal((string)order["_id"], Settings.OrderId);
            order = f.Get($"api/order/{Settings.OrderId}/detail");
            Assert.Equal(new[] { "a-full", "a-wax" }, order["servicesIds"].Select(t => (string)t));
            Assert.Equal(20980, (long)order["amount"]);
            // -70.6170 comes back as "-70.617", because a double keeps no trailing zero.
            Assert.Equal(new[] { "Av. Providencia 1234, Providencia", "-33.4263", "-70.617" },
                new[] { (string)order["direction"], (string)order["geo"]["_latitude"], (string)order["geo"]["_longitude"] });
            Assert.Equal(new[] { "CASH", "Lentes en la guantera", "True", "CLP" },
                new[] { (string)order["payMethod"], (string)order["vehicleObs"], (string)order["sendNow"], (string)order["currency"] });

            Cancel(h);
            // Status 2 is what every cancel or annulment in these tests leaves on the order.
            Assert.Equal(2, (int)f.Get($"api/order/{Settings.OrderId}/detail")["status"]);
        }

        [Fact]
        public void AnExtraTakenAgainAfterGoingBackToTheExtrasCountsOnce()
        {
            using var zone = new ClockZone(12);
            using var f = new AppFixture();
            var h = Ready(f, out _);
            ToReview(h, "Lavar Ahora", true);
            // Two steps back from the review return past the note step to the extras, with the wax
            // switch still on.
            h.Back();
            h.Back();
            Assert.True(h.WaitFor("== page AppClient.Views.ExtraServicePage"), h.Screen());

            h.Tap("Siguiente");
            h.Tap("Siguiente");

            Assert.True(h.WaitFor("ServiceReviewPage"), h.Screen());
            // The same total as with a single pass shows the wax is counted once.
            Assert.Contains("label: $20.980", h.Screen());
        }

        [Fact]
        public void AScheduledWashCarriesTheChosenDayAndBlockAndCancellingItWhenAcceptedGoesHome()
        {
            using var zone = new ClockZone(12);
            using var f = new AppFixture();
            var h = Ready(f, out var uid);
            // Two days ahead is open whatever the time of day.
            var day = DateTime.Today.AddDays(2);
            ToReview(h, "Agendar", false, () =>
            {
                // The blocks list ends at "18:30 a 19:00", so the picker is filled before a date
                // is typed.
                Assert.True(h.WaitFor("|18:30 a 19:00]"), h.Screen());
                h.Type("calendar", day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                // Blocks are half hours from 09:00, so index 3 is 09:00 + 3 × 0.5 h = 10:30.
                h.Pick("blocks", 3);
                Assert.Contains("picker blocks: 10:30 a 11:00 [09:00 a 09:30|", h.Screen());
                h.Tap("Confirmar");
            });
            Assert.Contains(", de 10:30 a 11:00", h.Screen());
            Request(h, 0);

            var oid = (string)OnlyOrder(f, uid)["_id"];
            var order = f.Get($"api/order/{oid}/detail");
            // 10:30 on the chosen day, as 10.5 hours after its midnight.
            Assert.Equal(day.AddHours(10.5), (DateTime)order["wash_time"]);
            Assert.Equal(new[] { "a-full" }, order["servicesIds"].Select(t => (string)t));
            Assert.Equal(new[] { "CARD", "False" }, new[] { (string)order["payMethod"], (string)order["sendNow"] });
            // MyServices lists it at that hour: the app asks with its whole-hour offset.
            var listed = f.Get($"api/userinfo/{uid}/orders/nextCloser?page=1&timezoneOffset={TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).Hours}");
            Assert.Equal(day.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + " 10:30", (string)listed["data"]["items"][0]["time_string"]);

            // The washer accepts; "Cancelar Lavado" ends on the main page, the waiting page gone with its modal.
            f.Post($"washer/washer1/orders/{oid}/accept");
            Assert.True(h.WaitFor("== page AppClient.Views.WashAcceptedPage"), h.Screen());
            h.Tap("Cancelar Lavado");
            Assert.True(h.WaitFor(s => s.StartsWith("== page AppClient.Views.MainPage") && !s.Contains("WaitingPage")), h.Screen());
            // The status is polled, since the change on the server may land after the page has
            // already changed.
            Assert.True(h.WaitFor(_ => (int)f.Get($"api/order/{oid}/detail")["status"] == 2), h.Screen());
        }

        [Fact]
        public void AfterHoursTheScheduleOffersTomorrowOnly()
        {
            // At 21:00 today has no blocks left, so the calendar opens on tomorrow.
            using var zone = new ClockZone(21);
            using var f = new AppFixture();
            var h = Ready(f, out var uid);
            var tomorrow = DateTime.Today.AddDays(1);
            ToReview(h, "Agendar", false, () =>
            {
                Assert.True(h.WaitFor("  days " + tomorrow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)), h.Screen());
                Assert.Contains("selected " + tomorrow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), h.Screen());
                h.Pick("blocks", 0);
                h.Tap("Confirmar");
            });
            Request(h, 0);
            // Block 0 is the first of the day, 09:00.
            Assert.Equal(tomorrow.AddHours(9), (DateTime)f.Get($"api/order/{OnlyOrder(f, uid)["_id"]}/detail")["wash_time"]);
            Cancel(h);
        }

        [Fact]
        public void WithNoWasherAvailableTheNoWashersPopupShows()
        {
            using var f = new AppFixture();
            // This position lies outside the area in the coverage tests too; with no washer there,
            // the popup shows before any review.
            var h = Ready(f, out _, -33.0150, -71.5500);
            h.Row("ServiceListView", 0);
            h.Tap("Agendar");
            Assert.True(h.WaitFor("== popup AppClient.Views.NoWashersFoundPopupPage"), h.Screen());
            Assert.Contains("label: No hemos encontrado lavador", h.Screen());
        }

        [Fact]
        public void TheLastRelaunchAnnulsTheOrderAndShowsTheNoWashersPopup()
        {
            using var zone = new ClockZone(12);
            using var f = new AppFixture();
            var h = Ready(f, out var uid);
            ToReview(h, "Lavar Ahora", false);
            Request(h, 1);
            var first = Settings.OrderId;
            // With Relaunch at 1, the first 0 tick resends the order once and the next ends the
            // search.
            Settings.Relaunch = 1;
            // The countdown service reaches 0: the order is annulled and sent again.
            MessagingCenter.Send(new TickedMessage { Message = "0" }, "TickedMessage");
            Assert.True(h.WaitFor(s => Settings.OrderId != first), h.Screen());
            Assert.Equal(2, (int)f.Get($"api/order/{first}/detail")["status"]);
            Assert.Equal(1, (int)f.Get($"api/order/{Settings.OrderId}/detail")["status"]);

            // The last block ends.
            MessagingCenter.Send(new TickedMessage { Message = "0" }, "TickedMessage");
            Assert.True(h.WaitFor("== popup AppClient.Views.NoWashersFoundPopupPage"), h.Screen());
            Assert.DoesNotContain("WaitingPage", h.Screen());
            Assert.Equal(2, (int)f.Get($"api/order/{Settings.OrderId}/detail")["status"]);
            Assert.Empty(f.Get($"api/userinfo/{uid}/orders/nextCloser")["data"]["items"]);
        }

        [Fact]
        public void TheOrderButtonSendsOneOrderAndARefusedOrderOpensNoWaitingPage()
        {
            using var f = new AppFixture();
            using var server = new LocalServer((request, body) =>
            {
                // The 800 ms delay keeps the first create_order pending when the second tap comes
                // at 0.3 s; every request gets a success answer with order o1.
                if (request.Contains("create_order")) System.Threading.Thread.Sleep(800);
                return (200, "{\"success\":true,\"data\":{\"items\":[{\"_id\":\"o1\"}]}}");
            });
            Settings.UserName = "Ana";
            Settings.UserLastName = "Rojas";
            Settings.UserEmail = "ana@example.com";
            Settings.Latitude = -33.4263;
            Settings.Longitude = -70.617;
            var vm = new AppClient.ViewModels.WashRequestReviewViewModel();
            // Index 1 is cash.
            vm.SelectedPaymentMethod = vm.PaymentMethods[1];

            vm.CreateOrder();
            f.Host.Pump(0.3);
            vm.CreateOrder();
            f.Host.Pump(2);

            // Exactly one create_order may arrive, although CreateOrder was called twice.
            Assert.Single(server.Requests, r => r.Contains("create_order"));
            Assert.Equal("o1", Settings.OrderId);

            // An order the server refuses opens no waiting page.
            using var refusing = new LocalServer((request, body) => (500, "{\"success\":false}"));
            bool waiting = false;
            vm.GoToWaitingPage += (s, e) => waiting = true;
            vm.CreateOrder();
            f.Host.Pump(1);
            Assert.Contains(refusing.Requests, r => r.Contains("create_order"));
            Assert.False(waiting);
        }

        [Fact]
        public void WithoutTheServersTimeTheScheduleStillOffersItsDays()
        {
            using var f = new AppFixture();
            using var server = new LocalServer((request, body) => (500, "{\"success\":false}"));

            var vm = new AppClient.ViewModels.ScheduleWashPageViewModel();

            // Days must come from the device clock when every call fails.
            Assert.True(f.Host.WaitFor(_ => vm.ItemList.Any()), f.Host.Screen());
            Assert.True(vm.MinDate >= DateTime.Today, vm.MinDate.ToString("o"));
        }

        [Fact]
        public void ThePricesPageListsEachCategorysServices()
        {
            using var f = new AppFixture();
            Ready(f, out _);
            var h = f.Host;
            h.Menu();
            Assert.True(h.WaitFor("== popup AppClient.Views.MenuPage"), h.Screen());
            // Row 5 of the menu opens the prices page, with one list for each category A, B and C.
            h.Row("ListViewMenu", 5);
            foreach (var list in new[] { "AServiceListView", "BServiceListView", "CServiceListView" })
                Assert.True(h.WaitFor(s => s.Contains("list " + list + ": 3 rows")), h.Screen());
            var screen = h.Screen();
            // A row's labels are joined with " | "; empty labels remain as blanks between the
            // separators.
            Assert.Contains("[0] Exterior + Interior | Tiempo aprox:  | 60 |  -  | 90 |  Min. | Valor:  | $16.990", screen);
            Assert.Contains("$19.990", screen);
            Assert.Contains("$23.990", screen);
        }
    }
}
