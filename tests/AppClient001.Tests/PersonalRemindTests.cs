/*
 * Goes through a logged-in app's personal info and reminder pages and checks each change on the
 * test server and in the saved settings. Open creates a fixture, sets the device token before the
 * login so the login carries it, and opens one menu item; the caller disposes the fixture. Config
 * is static, so the remind test puts NewChatRemind back in finally for the tests that follow.
 */
using System.IO;
using AppClient.Code;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppClient001.Tests
{
    /// <summary>Issue 10: personal info, password and reminder settings.</summary>
    [Collection("AppState")]
    public class PersonalRemindTests
    {
        static AppFixture Open(string menuItem, string deviceToken = null)
        {
            var f = new AppFixture();
            Config.DeviceToken = deviceToken;
            f.LogIn();
            f.Host.Menu();
            f.Host.Tap(menuItem);
            return f;
        }

        [Fact]
        public void A_name_change_reaches_the_server_and_shows_on_both_pages()
        {
            using var f = Open("个人信息");
            f.Host.Tap("登录名");
            // Tapping a row opens an input, and after ok the row shows the new value and the
            // server holds it.
            f.Host.Type("txtinput", "alice2");
            f.Host.Tap("btnok");
            Assert.True(f.Host.WaitFor("tap -: 登录名 | alice2"), f.Host.Screen());
            Assert.Equal("alice2", (string)f.Call("state/operator/1")["operatorname"]);
            f.Host.Tap("对外昵称");
            f.Host.Type("txtinput", "Ally");
            f.Host.Tap("btnok");
            Assert.True(f.Host.WaitFor("tap -: 对外昵称 | Ally"), f.Host.Screen());
            Assert.Equal("Ally", (string)f.Call("state/operator/1")["friendlyname"]);
            f.Host.Menu();
            Assert.Contains("label: alice2", f.Host.Screen());
        }

        [Fact]
        public void A_wrong_old_password_shows_its_error_and_a_good_change_lets_the_next_login_through()
        {
            using var f = Open("个人信息");
            f.Host.Tap("重置密码");
            f.Host.Type("旧密码", "wrong123");
            f.Host.Type("新密码", "newpass99");
            f.Host.Type("再次输入新密码", "newpass99");
            f.Host.Tap("保存");
            Assert.True(f.Host.WaitFor("~~ toast " + AppClient.Res.Main.String67), f.Host.Screen());
            // The new-password fields keep their text, so only the old password is typed again.
            f.Host.Type("旧密码", "alice123");
            f.Host.Tap("保存");
            Assert.True(f.Host.WaitFor("~~ toast " + AppClient.Res.Main.String68), f.Host.Screen());
            Assert.Equal("newpass99", (string)f.Call("state/operator/1")["password"]);
            // A login elsewhere sends the app back to the login page, which offers the stored password.
            f.Call("API/Client/login.ashx?act=login&accountid=1000", "username=alice&password=" + OperatorServer.Store.Md5("newpass99"));
            Assert.True(f.Host.WaitFor(s => s.StartsWith("== page AppClient.Views.LoginPage"), 20), f.Host.Screen());
            // Nothing is typed here, so the login passes only if the new password was stored.
            f.Host.Tap("btnLogin");
            Assert.True(f.Host.WaitFor("== page AppClient.Pages.MainPage"), f.Host.Screen());
        }

        [Fact]
        public void A_remind_switch_stays_off_after_a_restart_and_the_push_switch_resets_the_token()
        {
            using var f = Open("消息提醒", "token1");
            Assert.Equal("token1", (string)f.Call("state/operator/1")["devicetoken"]);
            try
            {
                f.Host.Toggle("新对话提醒");
                // Turning push off clears the device token on the server, and turning it on sends
                // the stored token again.
                f.Host.Toggle("接收后台推送通知");
                Assert.True(f.Host.WaitFor(_ => (string)f.Call("state/operator/1")["devicetoken"] == ""), f.Host.Screen());
                f.Host.Toggle("接收后台推送通知");
                Assert.True(f.Host.WaitFor(_ => (string)f.Call("state/operator/1")["devicetoken"] == "token1"), f.Host.Screen());
                Assert.Equal(0, (int)JObject.Parse(File.ReadAllText(Path.Combine(f.Home, "acr-settings.json")))[Consts.Param_Client_NewChatRemind]);
                // The restart shows that the off switch comes back from the saved file and not
                // only from memory.
                f.Start();
                f.Host.Menu();
                f.Host.Tap("消息提醒");
                Assert.Contains("label: 新对话提醒\nswitch -: off\nlabel: 新消息提醒\nswitch -: on", f.Host.Screen());
            }
            finally { Config.NewChatRemind = 1; }
        }
    }
}
