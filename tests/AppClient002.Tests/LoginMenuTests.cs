/*
 * Drives the real app through AppFixture and its Host, which types into fields, taps, toggles
 * switches, picks list rows, answers dialogs and waits on a text dump of the screen. In that dump,
 * "== page", "== popup" and "~~ toast" lines show what is displayed. The tests cover SMS-code
 * login, saving the profile, a wrong code, a send failure, every menu entry and logging out. Each
 * one checks the screen together with Settings, and some also check the server's user record
 * through f.Get. Most start from f.LogIn, and f.Start relaunches the app to check which page a
 * restart shows.
 */
using System;
using System.Linq;
using AppClient.Helpers;
using Xunit;

namespace AppClient002.Tests
{
    /// <summary>Issue 13's jobs on the real App: phone login, profile, the menus, log out.</summary>
    public class LoginMenuTests
    {
        /// <summary>
        /// The trailing space makes the page name match whole, so a page whose name only starts
        /// with the given one does not count.
        /// </summary>
        static bool On(string screen, string page) => screen.Split('\n').Any(l => l.StartsWith("== page AppClient.Views." + page + " "));

        [Fact]
        public void AFirstLoginWithTheSmsCodeRegistersTheUserAndLandsOnTheProfile()
        {
            using var f = new AppFixture();
            // Tapping the terms text opens their popup, and Back closes it before the phone number
            // is typed.
            f.Host.Tap("Acepto términos y condiciones de uso");
            Assert.Contains("== popup AppClient.Views.TOSPopupPage", f.Host.Screen());
            f.Host.Back();
            f.Host.Type("912345678", "912345678");
            // The terms switch is still off, so the send button refuses the tap and Host.Tap
            // throws.
            Assert.Throws<InvalidOperationException>(() => f.Host.Tap("Enviar código de confirmación"));

            // SendCode returns the code the fixture issued for that number, and EnterCode types it
            // on the code page.
            f.EnterCode(f.SendCode("912345678"));

            Assert.True(f.Host.WaitFor(s => On(s, "MyProfilePage")), f.Host.Screen());
            // The user id is "u" followed by the stored phone number without "+": 912345678 is
            // stored as +56912345678, giving u56912345678.
            var user = f.Get("api/userinfo/u56912345678");
            Assert.True((bool)user["success"]);
            Assert.Equal("+56912345678", (string)user["data"]["phoneNumber"]);
            Assert.True(Settings.IsLoggedIn);
            Assert.Equal("u56912345678", Settings.ClientId);
        }

        [Fact]
        public void SavingTheProfileLandsOnMainPageAndARestartStartsThere()
        {
            using var f = new AppFixture();
            var uid = f.LogIn(name: "Ana", lastName: "Rojas", email: "ana@example.com");

            var user = f.Get("api/userinfo/" + uid)["data"];
            Assert.Equal(new[] { "Ana", "Rojas", "ana@example.com" }, new[] { (string)user["name"], (string)user["lastname"], (string)user["email"] });
            // A relaunch reads the saved login, so a user with a saved profile opens on MainPage.
            f.Start();
            Assert.True(On(f.Host.Screen(), "MainPage"), f.Host.Screen());
        }

        [Fact]
        public void AWrongCodeShowsItsErrorAndStaysOnTheCodePage()
        {
            using var f = new AppFixture();
            var code = f.SendCode("987654321");

            // Adding one modulo 1000000 and padding to six digits always gives a different code of
            // the same shape, for example 999999 becomes 000000.
            f.EnterCode(((int.Parse(code) + 1) % 1000000).ToString("D6"));

            Assert.True(f.Host.WaitFor("~~ toast Error al verificar el código"), f.Host.Screen());
            Assert.True(On(f.Host.Screen(), "VerificationCodePage"), f.Host.Screen());
            Assert.False(Settings.IsLoggedIn);
            Assert.False((bool)f.Get("api/userinfo/u56987654321")["success"]);
        }

        [Fact]
        public void ANumberTheSmsCannotBeSentToSaysSoAndEndsTheWait()
        {
            using var f = new AppFixture();
            // A three-digit number goes in the phone field, and the terms switch is turned on so
            // the send tap goes through.
            f.Host.Type("912345678", "912");
            f.Host.Toggle("switchTOS");

            f.Host.Tap("Enviar código de confirmación");

            Assert.True(f.Host.WaitFor("~~ toast Error al enviar el código"), f.Host.Screen());
            // The busy flag is cleared after the failure, so the page is not left waiting.
            Assert.False(((AppClient.ViewModels.BaseViewModel)f.Host.App.MainPage.BindingContext).IsBusy);
        }

        [Fact]
        public void AProfileTheServerDoesNotSaveIsNotReportedSaved()
        {
            using var f = new AppFixture();
            f.LogIn();
            f.OpenMenu();
            // Menu row 1 opens the profile page.
            f.Host.Row("ListViewMenu", 1);
            Assert.True(f.Host.WaitFor(s => On(s, "MyProfilePage")), f.Host.Screen());
            // Only requests made from here on reach this stub, and it answers 500 to all of them,
            // so only the save fails.
            using var server = new LocalServer((request, body) => (500, "{\"success\":false}"));

            f.Host.Tap("Guardar y continuar");
            // Accepts the dialog raised by the save.
            f.Host.Answer("Ok");

            Assert.True(f.Host.WaitFor("~~ toast Datos no guardados"), f.Host.Screen());
            Assert.True(On(f.Host.Screen(), "MyProfilePage"), f.Host.Screen());
            Assert.DoesNotContain("Datos guardados exitosamente", f.Host.Screen());
        }

        [Fact]
        public void EveryMenuItemOpensAPageOfItsOwn()
        {
            using var f = new AppFixture();
            f.LogIn();
            var h = f.Host;
            // The page under MainPage (the second "== page" line) after choosing a row of the menu, then of the sub-menu.
            string Detail() => h.Screen().Split('\n').Where(l => l.StartsWith("== page")).Skip(1).FirstOrDefault() ?? "";
            // Notes the current detail page, picks a menu row and optionally a sub-menu row, then
            // waits until no popup shows and the detail page has changed.
            string Open(int row, int? subRow = null)
            {
                var before = Detail();
                f.OpenMenu();
                h.Row("ListViewMenu", row);
                if (subRow != null) h.Row("ListViewMenu", subRow.Value);
                Assert.True(h.WaitFor(s => !s.Contains("== popup") && Detail() != before), h.Screen());
                h.Wait(1); // MainPage closes its drawer 100 ms after the swap, as a user waits for it
                return Detail();
            }

            // Row 6 opens a sub-menu whose rows 0, 1 and 3 open pages. Its row 2 opens an external
            // link, which is checked separately below.
            var pages = new[] { Open(1), Open(2), Open(3), Open(4), Open(5), Open(0), Open(6, 0), Open(6, 1), Open(6, 3) };

            // Each detail line reads "== page AppClient.Views.Name ...", so the third field
            // without the namespace prefix is the page name.
            Assert.Equal(new[] { "MyProfilePage", "MyCarsPage", "MyAddressPage", "MyServicesPage", "PricingPage", "WashRequestPage", "CoveragePage", "FAQPage", "TOSPage" },
                pages.Select(p => p.Split(' ')[2].Substring("AppClient.Views.".Length)));
            f.OpenMenu();
            h.Row("ListViewMenu", 6);
            h.Row("ListViewMenu", 2);
            // Printed keeps the host's "~~" lines. Opening the link prints its address and builds
            // no page.
            Assert.Contains("~~ open whatsapp://send/?phone=+56900000000", h.Printed);
            h.Tap("ic_share");
            // The share text carries the logged-in user's name.
            Assert.Contains(h.Printed, l => l.StartsWith("~~ share ¿Quieres tener tu auto limpio? Ana quiere"));
            // Sharing builds no screen: the page shown stays.
            Assert.True(h.WaitFor(s => !s.Contains("== popup") && Detail().Contains("TOSPage")), h.Screen());
        }

        [Fact]
        public void LoggingOutReturnsToLoginPageAndARestartStartsThere()
        {
            using var f = new AppFixture();
            f.LogIn();
            // A device token is set before logging out to show that logging out keeps it.
            Settings.DeviceToken = "device-1";

            f.OpenMenu();
            f.Host.Tap("CERRAR SESIÓN");

            Assert.True(f.Host.WaitFor(s => On(s, "LoginPage")), f.Host.Screen());
            Assert.False(Settings.IsLoggedIn);
            Assert.True(string.IsNullOrEmpty(Settings.ClientId) && string.IsNullOrEmpty(Settings.UserName));
            Assert.Equal("device-1", Settings.DeviceToken);
            // IsLoggedIn is now false, so a relaunch opens on LoginPage again.
            f.Start();
            Assert.True(On(f.Host.Screen(), "LoginPage"), f.Host.Screen());
        }
    }
}
