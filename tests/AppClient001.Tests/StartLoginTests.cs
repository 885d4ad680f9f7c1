/*
 * Covers the app from its start to a running sync. This includes the login page's answers to good,
 * wrong and empty input, the state menu and its failure toast, and being logged out by a login
 * elsewhere. It also includes a later start that logs in again by itself and recovery when the
 * server no longer knows the sid. Each test builds its own AppFixture and checks the screen dump,
 * the test server's state, the static Config and AppFixture.Syncing.
 */
using System.Linq;
using AppClient.Code;
using AppClient.Res;
using Xunit;

namespace AppClient001.Tests
{
    /// <summary>Issue 6: the start, the login, the main page, the online state and the live sync's errors.</summary>
    [Collection("AppState")]
    public class StartLoginTests
    {
        /// <summary>
        /// A screen dump starts with the front page's line, so StartsWith on these tells which page
        /// is showing.
        /// </summary>
        const string LoginPage = "== page AppClient.Views.LoginPage", MainPage = "== page AppClient.Pages.MainPage";

        [Fact]
        public void A_login_reaches_the_main_page_and_the_sync_runs()
        {
            using var f = new AppFixture();
            Assert.StartsWith(LoginPage, f.Host.Screen());
            f.LogIn();
            Assert.True((bool)f.Call("state/operator/1")["online"]);
            Assert.True(AppFixture.Syncing);
        }

        [Fact]
        public void A_wrong_password_stays_on_the_login_page_with_its_toast()
        {
            using var f = new AppFixture();
            f.Submit("1000", "alice", "wrong123");
            Assert.True(f.Host.WaitFor("~~ toast " + Login.String7), f.Host.Screen());
            Assert.StartsWith(LoginPage, f.Host.Screen());
            // The login controls are enabled again after the failure.
            Assert.DoesNotContain("(disabled)", f.Host.Screen());
        }

        [Fact]
        public void An_empty_account_stays_on_the_login_page_without_a_request()
        {
            using var f = new AppFixture();
            // The half-second wait leaves time for a request, and Requests staying 0 shows the
            // empty account was stopped before one.
            f.Submit("", "alice", "alice123");
            f.Host.Wait(0.5);
            Assert.StartsWith(LoginPage, f.Host.Screen());
            Assert.DoesNotContain("(disabled)", f.Host.Screen());
            Assert.Equal(0, f.Requests);
        }

        [Fact]
        public void A_state_change_reaches_the_server_and_shows_in_the_menu()
        {
            using var f = new AppFixture();
            f.LogIn();
            f.Host.Menu();
            f.Host.Tap("labstate");
            f.Host.Answer("忙碌");
            Assert.True(f.Host.WaitFor("tap -: 忙碌"), f.Host.Screen());
            Assert.Equal((int)EnumOperatorStatus.busy, (int)f.Call("state/operator/1")["status"]);

            // A reply that is no JSON at all (this listener answers "ok") is a failure: its toast shows.
            using (var other = new HttpHelperTests.Listener())
            {
                // Config is static, so the real URL is put back once the failure toast has been
                // seen.
                string url = Config.ServerURL;
                Config.ServerURL = other.Url;
                f.Host.Tap("labstate");
                f.Host.Answer("离开");
                Assert.True(f.Host.WaitFor("~~ toast " + Main.String59), f.Host.Screen());
                Config.ServerURL = url;
            }
            // The failed change leaves the menu showing the last state the server accepted.
            Assert.Contains("tap -: 忙碌", f.Host.Screen());
        }

        [Fact]
        public void A_second_login_elsewhere_sends_the_first_back_to_the_login_page()
        {
            using var f = new AppFixture();
            f.LogIn();
            var other = f.Call("API/Client/login.ashx?act=login&accountid=1000", "username=alice&password=" + OperatorServer.Store.Md5("alice123"));
            Assert.False((bool)other["IsError"]);
            Assert.True(f.Host.WaitFor(s => s.StartsWith(LoginPage) && s.Contains("~~ toast " + Main.String12)), f.Host.Screen());
            // Being logged out also sets Config.RunState back to 0.
            Assert.Equal(0, Config.RunState);
        }

        [Fact]
        public void A_later_start_opens_the_main_page_and_logs_in_again()
        {
            using var f = new AppFixture();
            f.LogIn();
            long sid = (long)f.Call("state/operator/1")["sid"];
            // The stored login takes a restart straight to the main page, and a new sid on the
            // server shows that a fresh login took place.
            f.Start();
            Assert.StartsWith(MainPage, f.Host.Screen());
            Assert.True(f.Host.WaitFor(_ => AppFixture.Syncing && (long)f.Call("state/operator/1")["sid"] != sid), f.Host.Screen());
        }

        [Fact]
        public void The_login_at_a_later_start_stores_the_robot_avatar_the_server_sends()
        {
            using var f = new AppFixture();
            f.LogIn();
            long sid = (long)f.Call("state/operator/1")["sid"];
            // A stale avatar is set first, so an empty value afterwards can only come from the
            // login's reply.
            Config.RobotAvatar = "robot-from-an-earlier-login.png";
            f.Start();
            Assert.True(f.Host.WaitFor(_ => AppFixture.Syncing && (long)f.Call("state/operator/1")["sid"] != sid), f.Host.Screen());
            Assert.Equal("", Config.RobotAvatar);
        }

        [Fact]
        public void A_lost_login_on_the_server_is_made_again_by_itself()
        {
            using var f = new AppFixture();
            f.LogIn();
            long sid = Config.SID;
            Config.SID = sid + 1;                      // the server no longer knows the app's sid: "login error2"
            f.Call("visitor/open", "name=v1");        // wakes the held synch, so the next one asks with that sid
            Assert.True(f.Host.WaitFor(_ => f.Host.Printed.Contains("~~ toast 连接已断开，正在尝试重新建立连接...") && Config.SID != sid + 1 && AppFixture.Syncing, 20), f.Host.Screen());
            Assert.Equal(Config.SID, (long)f.Call("state/operator/1")["sid"]);
        }
    }
}
