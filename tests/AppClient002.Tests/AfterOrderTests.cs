/*
 * Walks through what follows an order on the real app. Accepted registers a user on the test
 * server, marks them logged in through Settings, starts the app, creates an order through the API
 * and has washer1 accept it. Paid builds on that with a cash payment and a return to the main
 * page, and OnTheMap adds the on-the-way status and opens the map. Each test starts from one of
 * these steps and checks the order's detail on the server.
 */
using System;
using System.IO;
using System.Linq;
using AppClient.Helpers;
using Xunit;

namespace AppClient002.Tests
{
    /// <summary>Issue 16's jobs on the real App: the washer accepts, pay, follow the washer, history, photos, rating.</summary>
    public class AfterOrderTests
    {
        /// <summary>
        /// The page name must be followed by a space, so it is matched whole and not as the prefix
        /// of a longer name.
        /// </summary>
        static bool On(string screen, string page) => screen.Split('\n').Any(l => l.StartsWith("== page AppClient.Views." + page + " "));

        // A logged-in user whose order (sent through the server's API, as the booking would) the washer accepts.
        static string Accepted(AppFixture f, bool card)
        {
            var uid = "u56911112222";
            f.Post("api/register_user/c/" + uid, new { name = "Ana", lastname = "Rojas", email = "ana@example.com", phoneNumber = "+56911112222" });
            (Settings.ClientId, Settings.UserName, Settings.UserLastName, Settings.UserEmail, Settings.IsLoggedIn) = (uid, "Ana", "Rojas", "ana@example.com", true);
            // Settings are written before Start so the app opens as this logged-in user, and the
            // card choice is set before the order is created.
            f.Start();
            Settings.IsCardPaymentMethodSelected = card;
            var oid = (string)f.Post("api/create_order", new
            {
                clientId = uid, serviceId = "a-ext", payMethod = card ? "CARD" : "CASH", direction = "Av. Providencia 1234, Providencia",
                geo = new { latitude = -33.4263, longitude = -70.6170 }, vehicleBrand = "Kia", vehicleModel = "Morning", vehiclePlate = "AB1234"
            })["orderId"];
            // The app notices the acceptance by itself and moves to WashAcceptedPage.
            f.Post($"washer/washer1/orders/{oid}/accept");
            Assert.True(f.Host.WaitFor(s => On(s, "WashAcceptedPage")), f.Host.Screen());
            return oid;
        }

        // Pays cash and goes back to the main page, where the washer's progress shows.
        static string Paid(AppFixture f)
        {
            var oid = Accepted(f, false);
            f.Host.Tap("Confirmar");
            Assert.True(f.Host.WaitFor(s => On(s, "SuccessfullPaymentPage")), f.Host.Screen());
            f.Host.Tap("Continuar");
            // The drawer closes 100 ms after the page changes.
            Assert.True(f.Host.WaitFor(s => On(s, "WashRequestPage")), f.Host.Screen());
            // The extra 0.2 s outlasts that delay, so later taps reach the main page.
            f.Host.Wait(0.2);
            return oid;
        }

        // Paid, the washer on the way, and "Ver" opens the map page with its route.
        static void OnTheMap(AppFixture f)
        {
            var oid = Paid(f);
            // Status 6 shows as en camino on the main page, and Ver opens the map with a two-point
            // route.
            f.Post($"washer/washer1/orders/{oid}/status/6");
            Assert.True(f.Host.WaitFor("en camino"), f.Host.Screen());
            f.Host.Tap("Ver");
            Assert.True(f.Host.WaitFor(s => On(s, "WasherMapPage") && s.Contains("route: 2 points")), f.Host.Screen());
        }

        static int Status(AppFixture f, string oid) => (int)f.Get($"api/order/{oid}/detail")["status"];

        [Fact]
        public void AnOrderAcceptedByTheWasherOpensWashAcceptedPage()
        {
            using var f = new AppFixture();
            Accepted(f, true);
            var screen = f.Host.Screen();
            Assert.Contains("Pedro Soto", screen);
            // The arrival estimate is a minute range such as 10 - 20 Min.
            Assert.Matches(@"label: Estará en el lugar: \nlabel: \d+ - \d+ Min", screen);
            Assert.Contains("Pagar", screen);
            Assert.True(f.Host.WaitFor("09:5"), f.Host.Screen());
        }

        [Fact]
        public void PayingByCardEndsOnTheUnpaidPageAndAnnulsTheOrder()
        {
            using var f = new AppFixture();
            var oid = Accepted(f, true);
            f.Host.Tap("Pagar");
            Assert.True(f.Host.WaitFor(s => On(s, "ErrorPaymentPage")), f.Host.Screen());
            // After the failed card payment, the server's status turns to 2 and payment reads
            // failed.
            Assert.True(f.Host.WaitFor(s => Status(f, oid) == 2), f.Host.Screen());
            Assert.Equal("failed", (string)f.Get($"api/order/{oid}/detail")["payment"]);
        }

        [Fact]
        public void PayingCashEndsOnTheSuccessPageWithTheServersAmount()
        {
            using var f = new AppFixture();
            var oid = Accepted(f, false);
            f.Host.Tap("Confirmar");
            Assert.True(f.Host.WaitFor(s => On(s, "SuccessfullPaymentPage")), f.Host.Screen());
            var log = Path.Combine(f.Home, "facebook.log");
            // The purchase entry in the log carries the amount the server set, 9990 CLP.
            Assert.True(f.Host.WaitFor(s => File.Exists(log) && File.ReadAllText(log).Contains("purchase 9990 CLP")), f.Host.Screen());
            Assert.Equal("cash", (string)f.Get($"api/order/{oid}/detail")["payment"]);
        }

        [Fact]
        public void AWasherOnTheWayShowsOnTheMapPageWithARoute()
        {
            using var f = new AppFixture();
            OnTheMap(f);
            var screen = f.Host.Screen();
            Assert.Contains("pin Washer: ", screen);
            Assert.Contains("pin My Car: ", screen);
            Assert.Contains("Pedro Soto", screen);
        }

        [Fact]
        public void TheMapPagesPositionButtonWithTheServiceUnreachableSaysSo()
        {
            using var f = new AppFixture();
            OnTheMap(f);
            // Points the wash service at a loopback address on port 9 before the position button
            // is tapped.
            Environment.SetEnvironmentVariable("APPCLIENT_WASH_URL", "http://127.0.0.1:9/");

            f.Host.Tap("ic_position");

            // Any toast with no crash line passes, so the failure has to be shown to the user, not
            // thrown.
            Assert.True(f.Host.WaitFor(s => f.Host.Printed.Any(l => l.StartsWith("~~ toast "))), f.Host.Screen());
            Assert.DoesNotContain(f.Host.Printed, l => l.StartsWith("?? crash"));
        }

        [Fact]
        public void AFinishedOrderIsListedUnderHistoryWithItsPhotos()
        {
            using var f = new AppFixture();
            var oid = Paid(f);
            f.Post($"washer/washer1/orders/{oid}/photos", new { downloadURL = "http://photos.example/1.jpg" });
            // Status 11 finishes the order, which is then listed under Anteriores in the history
            // opened from menu row 4.
            f.Post($"washer/washer1/orders/{oid}/status/11");
            f.Host.Menu();
            Assert.True(f.Host.WaitFor("list ListViewMenu"), f.Host.Screen());
            f.Host.Row("ListViewMenu", 4);
            Assert.True(f.Host.WaitFor("tab Anteriores"), f.Host.Screen());
            f.Host.Tap("Anteriores");
            Assert.True(f.Host.WaitFor(s => s.Contains("Av. Providencia 1234") && s.Contains("Pedro Soto")), f.Host.Screen());
            f.Host.Row("ServicesListView", 0);
            // Tapping the finished order prints its photo list, here the one URL posted above.
            Assert.True(f.Host.WaitFor("~~ photos 1: http://photos.example/1.jpg"), f.Host.Screen());
        }

        [Fact]
        public void ARatingReachesTheServer()
        {
            using var f = new AppFixture();
            var oid = Paid(f);
            f.Post($"washer/washer1/orders/{oid}/status/11");
            Assert.True(f.Host.WaitFor("Calificar"), f.Host.Screen());
            f.Host.Tap("Calificar");
            // Calificar opens a choice, and its Calificar lavador entry opens the rating popup.
            f.Host.Answer("Calificar lavador");
            Assert.True(f.Host.WaitFor("== popup AppClient.Views.QualificationPage"), f.Host.Screen());
            f.Host.Tap("star4");
            f.Host.Type("commentary", "Muy bien");
            f.Host.Tap("send");
            Assert.True(f.Host.WaitFor("¡Gracias por tu calificación!"), f.Host.Screen());
            // The wash status goes back to 0 once the rating is sent.
            Assert.Equal(0, Settings.CurrentWashStatus);
            // The server keeps the rating on the order; its detail hands the order back whole.
            var q = f.Get($"api/order/{oid}/detail")["qualification"];
            Assert.Equal(4, (int)q["value"]);
            Assert.Equal("Muy bien", (string)q["commentary"]);
        }
    }
}
