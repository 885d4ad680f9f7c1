/*
 * Checks booking rules on the view models alone, without the App on a page: review totals, the
 * hours when washing now is offered, dropping a slot today no longer has, and the order-state
 * flags. Each test points the view models at a LocalServer whose handler answers only what that
 * test needs, mostly a failing 500, or sets Settings and culture directly. Because the view models
 * start their server calls when they are built, the tests poll until those calls have been
 * answered before they assert anything.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using AppClient.Helpers;
using AppClient.ViewModels;
using Xunit;

namespace AppClient002.Tests
{
    public class BookingRuleTests
    {
        [Fact]
        public void ReviewTotalsAddTheExtraAndTakeTheDiscount()
        {
            // The culture is fixed so that the expected "$15.000" strings do not depend on the
            // machine's culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Settings.PriceNumber = 15000;
            Settings.ExtraPrice = 3500;
            Settings.DiscountRate = 10;
            Settings.Extra = false;

            var vm = new WashRequestReviewViewModel();

            Assert.True(vm.HasDiscount);
            Assert.Equal("Cupón: 10% dcto", vm.DiscountLabel);
            Assert.Equal("$15.000", vm.Price);
            // 10% of 15000 is 1500, and 15000 - 1500 = 13500.
            Assert.Equal("- $1.500", vm.DiscountValue);
            Assert.Equal("$13.500", vm.FinalPrice);

            // Turning the extra on after the view model exists must change its totals, so it reads
            // Settings each time: 15000 + 3500 = 18500, 10% of that is 1850, and 18500 - 1850 =
            // 16650.
            Settings.Extra = true;
            Assert.Equal("$18.500", vm.Price);
            Assert.Equal("- $1.850", vm.DiscountValue);
            Assert.Equal("$16.650", vm.FinalPrice);

            Assert.Equal(new[] { "CARD", "CASH" }, vm.PaymentMethods.Select(p => p.Value));
            Assert.Equal(new[] { "Tarjeta", "Efectivo" }, vm.PaymentMethods.Select(p => p.Name));
        }

        [Fact]
        public void WashNowIsOfferedFromStartHourUntilFourMinutesPastEndHour()
        {
            // The view model adds the device's whole-hour offset to the server's UTC time.
            int offset = (int)TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalHours;
            string time = null;
            // Only "/ServerTime" gets a successful answer, and only while time is set; every other
            // request, and that one when time is null, gets 500.
            using var server = new LocalServer((request, body) => request.Contains("/ServerTime") && time != null
                ? (200, "{\"success\":true,\"time\":\"" + time + "\"}")
                : (500, "{\"success\":false}"));
            bool At(int hour, int minute)
            {
                // The server's time is written as UTC, local hour minus offset, so after the view
                // model adds the offset back its clock reads hour:minute. With offset -3, At(9, 0)
                // sends 12:00.
                time = DateTime.Today.AddHours(hour - offset).AddMinutes(minute).ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
                return WashNowShown();
            }

            // The window is 9:00 through 20:04: 8:59 and 20:05 fall outside, and 20:04 is the last
            // minute inside.
            Assert.False(At(8, 59));
            Assert.True(At(9, 0));
            Assert.True(At(19, 59));
            Assert.True(At(20, 4));
            Assert.False(At(20, 5));

            // Without the server's time the device's UTC clock stands in, offset once.
            time = null;
            var local = DateTime.UtcNow.AddHours(offset);
            // This is the same 9:00 to 20:04 rule, worked out here from the device's own clock.
            Assert.Equal(local.Hour >= 9 && local.Hour < 20 || local.Hour == 20 && local.Minute < 5, WashNowShown());

            // So it does when the server cannot be reached.
            Environment.SetEnvironmentVariable("APPCLIENT_WASH_URL", "http://127.0.0.1:9/");
            local = DateTime.UtcNow.AddHours(offset);
            Assert.Equal(local.Hour >= 9 && local.Hour < 20 || local.Hour == 20 && local.Minute < 5, WashNowShown());
        }

        [Fact]
        public void ASlotThatTodayNoLongerOffersIsDroppedWhenTodayIsChosen()
        {
            using var zone = new BookingTests.ClockZone(12);
            using var server = new LocalServer((request, body) => (500, "{\"success\":false}"));
            var vm = new ScheduleWashPageViewModel();
            // The view model reads the phone's offset before it asks for the server's time.
            var until = DateTime.UtcNow.AddSeconds(10);
            // The loop waits at most 10 s for the first request to arrive.
            while (server.Requests.Count == 0 && DateTime.UtcNow < until)
                Thread.Sleep(20);
            vm.CalendarSelectedDate = DateTime.Today.AddDays(1);
            // A 9:00 block exists tomorrow; at the pinned noon it has already passed today.
            vm.BlockSelected = vm.ItemList.First(b => b.Hour == 9);
            Assert.True(vm.IsDateComplete);

            vm.CalendarSelectedDate = DateTime.Today;

            Assert.Null(vm.BlockSelected);
            Assert.False(vm.IsDateComplete);
        }

        [Fact]
        public void TheFinishedStateEndsWithTheNextOrdersStates()
        {
            using var server = new LocalServer((request, body) => (500, "{\"success\":false}"));
            var vm = new WashRequestViewModel();
            // Its start asks for the server's time; the answer comes before the server goes.
            var until = DateTime.UtcNow.AddSeconds(10);
            // This is the same 10 s wait as in WashNowShown: one of the two flags is set once the
            // time answer, here a 500, has been handled.
            while (!vm.ShowWashNow && !vm.ShowWorkingHours && DateTime.UtcNow < until)
                Thread.Sleep(20);
            vm.CheckOrderStatus(11);
            Assert.True(vm.IsFinished);

            // A later status must clear IsFinished as well as set the flag for its own state.
            vm.CheckOrderStatus(6);

            Assert.False(vm.IsFinished);
            Assert.True(vm.IsIncoming);
        }

        static bool WashNowShown()
        {
            var vm = new WashRequestViewModel();
            var until = DateTime.UtcNow.AddSeconds(10);
            while (!vm.ShowWashNow && !vm.ShowWorkingHours && DateTime.UtcNow < until)
                Thread.Sleep(20);
            // Exactly one of the two must be shown; a timeout leaves both false and fails here.
            Assert.NotEqual(vm.ShowWashNow, vm.ShowWorkingHours);
            return vm.ShowWashNow;
        }
    }
}
