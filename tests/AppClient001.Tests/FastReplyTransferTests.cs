/*
 * Drives the app's chat pages through a host that taps, types and prints a text dump of the
 * screen, then checks the outcome against the test server's state. OpenChat logs alice in, has a
 * visitor open a chat and accepts it from the waiting list. Session reads one chat's server state
 * by its id. Bob stands in for a second operator working through the HTTP API, so the app sees a
 * colleague's actions. The AppState collection keeps these tests from running in parallel with the
 * other classes in that collection.
 */
using System.Linq;
using AppClient.Code;
using AppClient.Code.Models;
using Newtonsoft.Json.Linq;
using OperatorServer;
using Xamarin.Forms;
using Xunit;

namespace AppClient001.Tests
{
    /// <summary>Issue 9: fast replies, transferring a chat, and a colleague's transfer request, with bob working through HTTP.</summary>
    [Collection("AppState")]
    public class FastReplyTransferTests
    {
        /// <summary>Logs alice in, lets a visitor open a chat, opens it from the waiting list and accepts it.</summary>
        static long OpenChat(AppFixture f)
        {
            // The chat page asks DependencyService for a keyboard helper, so the host's version is
            // registered before the page opens.
            DependencyService.Register<IKeyboardHelper, Host001.Keyboard>();
            f.LogIn();
            long sid = (long)f.Call("visitor/open", "name=Tom")["Data"]["sessionid"];
            // The visitor's chat appears in the waiting list by itself, and the accept button sits
            // behind the dialogue page's 更多 menu.
            Assert.True(f.Host.WaitFor("list lvWait: 1 rows"), f.Host.Screen());
            f.Host.Row("lvWait", 0);
            f.Host.Tap("btnDialogue");
            f.Host.Tap("更多");
            f.Host.Tap("btnAccept");
            Assert.True(f.Host.WaitFor("alice accepted the chat"), f.Host.Screen());
            return sid;
        }

        static JObject Session(AppFixture f, long sid) => f.Call("state/session/" + sid);

        /// <summary>bob, logged in through HTTP, does oaction <paramref name="act"/>; the server's answer.</summary>
        static JObject Bob(AppFixture f, string act, string form)
        {
            // Each call logs bob in again with the MD5 of his password and uses the returned sid.
            // form is appended raw, so its values must already be form-encoded, as in please+take.
            var login = f.Call("API/Client/login.ashx?act=login&accountid=1000", "username=bob&password=" + Store.Md5("bob12345"));
            return f.Call("API/Client/oaction.ashx?accountid=1000", $"act={act}&operatorid=2&sid={login["Data"]["sid"]}&{form}");
        }

        [Fact]
        public void A_fast_reply_from_each_tab_is_sent_to_the_chat()
        {
            using var f = new AppFixture();
            long sid = OpenChat(f);
            f.Host.Tap("btnFastReply");
            // The Mine tab opens first, and 直接发送 sends its row 0 at once. The page is then opened
            // again for the company tab.
            Assert.True(f.Host.WaitFor("-- Mine\n  [0] One moment"), f.Host.Screen());
            f.Host.Row("replyList", 0);
            f.Host.Tap("直接发送");
            f.Host.Tap("btnFastReply");
            f.Host.Tap("企业回复");
            Assert.True(f.Host.WaitFor("-- Greetings\n  [0] Hello"), f.Host.Screen());
            f.Host.Row("replyList", 0);
            f.Host.Tap("直接发送");
            Assert.StartsWith("== page AppClient.Views.DialoguePage", f.Host.Screen());
            // Waits until the server holds both messages of type 2 for this chat.
            Assert.True(f.Host.WaitFor(_ => Session(f, sid)["messages"].Count(m => (int)m["msgtype"] == 2) == 2), f.Host.Screen());
            // Each send runs on its own task, so the two may reach the server in either order.
            Assert.Equal(new[] { "Hello, how can I help you?", "One moment please, I am checking." },
                Session(f, sid)["messages"].Where(m => (int)m["msgtype"] == 2).Select(m => (string)m["text"]).OrderBy(t => t));
        }

        [Fact]
        public void A_cleared_search_shows_every_company_reply_again()
        {
            using var f = new AppFixture();
            OpenChat(f);
            f.Host.Tap("btnFastReply");
            Assert.True(f.Host.WaitFor("-- Mine\n  [0] One moment"), f.Host.Screen());   // the replies are loaded behind a wait popup
            f.Host.Tap("企业回复");
            // Searching Bye leaves one of the three company replies, and clearing the bar brings
            // all three back.
            f.Host.Type("searchBar", "Bye");
            Assert.True(f.Host.WaitFor("list replyList: 1 rows"), f.Host.Screen());
            f.Host.Type("searchBar", null);             // the search bar's clear button leaves no text
            Assert.True(f.Host.WaitFor("list replyList: 3 rows"), f.Host.Screen());
            f.Host.Back();                                // a fast reply page left open would also take the next test's sends
        }

        [Fact]
        public void The_reply_sync_returns_the_shared_and_the_own_replies()
        {
            using var f = new AppFixture();
            f.LogIn();
            var replies = AppClient.Code.SynchCommonData.SynchReplyData();
            // The titles are sorted so the check does not depend on the order of the merged list.
            Assert.Equal(new[] { "Bye", "Hello", "One moment", "Price list" }, replies.ReplyItemList.Select(r => r.title).OrderBy(t => t));
        }

        [Fact]
        public void A_chat_transferred_to_bob_becomes_his_when_he_accepts()
        {
            using var f = new AppFixture();
            long sid = OpenChat(f);
            f.Host.Tap("更多");
            f.Host.Tap("btnTransfer");
            // Operators are grouped by team, and the operator doing the transfer is left out of
            // the list.
            Assert.True(f.Host.WaitFor("-- Sales\n  [0] bob"), f.Host.Screen());
            Assert.DoesNotContain("alice", f.Host.Screen().Split("list operatorList")[1]);
            // The search narrows the list by name: car leaves only carol under Support.
            f.Host.Type("searchBar", "car");
            Assert.True(f.Host.WaitFor("list operatorList: 1 rows\n  -- Support\n  [0] carol"), f.Host.Screen());
            f.Host.Type("searchBar", "bob");
            f.Host.Tap("转接");
            // The request only marks the chat with bob's operator id 2, and ownership changes when
            // he accepts below.
            Assert.True(f.Host.WaitFor(_ => (long)Session(f, sid)["transferto"] == 2), f.Host.Screen());
            Assert.False((bool)Bob(f, "accepttransferchat", "sessionids=" + sid)["IsError"]);
            Assert.Equal(2, (long)Session(f, sid)["currentoperatorid"]);
        }

        [Theory]
        [InlineData("接受", 1)]
        [InlineData("拒绝", 2)]
        [InlineData("忽略", 2)]
        public void A_transfer_request_from_bob_is_answered(string answer, long owner)
        {
            using var f = new AppFixture();
            f.LogIn();
            f.Host.Menu();
            f.Host.Tap("转接请求");
            // The request page is opened while still empty, so the request has to arrive on a page
            // that is already open.
            Assert.True(f.Host.WaitFor("label: 暂无转接请求"), f.Host.Screen());
            long sid = (long)f.Call("visitor/open", "name=Ann")["Data"]["sessionid"];
            // bob first takes the chat, then asks operator 1 to take it over with a remark.
            Assert.False((bool)Bob(f, "acceptchat", "sessionid=" + sid)["IsError"]);
            Assert.False((bool)Bob(f, "transferchat", $"sessionid={sid}&targetoperatorid=1&remark=please+take")["IsError"]);
            // The request comes onto the open page by itself.
            Assert.True(f.Host.WaitFor("list transferList: 1 rows\n  [0] bob | (请求转接 | Ann | 的对话) | please take"), f.Host.Screen());
            f.Host.Row("transferList", 0);
            f.Host.Tap(answer);
            Assert.True(f.Host.WaitFor("label: 暂无转接请求"), f.Host.Screen());
            // Accepting moves the chat to operator 1, while refusing and ignoring leave it with
            // bob. Only ignoring keeps transferto at 1.
            Assert.Equal(owner, (long)Session(f, sid)["currentoperatorid"]);
            Assert.Equal(answer == "忽略" ? 1 : 0, (long)Session(f, sid)["transferto"]);
            if (owner != 1) return;
            // An accepted transfer is one of alice's chats.
            f.Host.Menu();
            f.Host.Tap("对话");
            Assert.True(f.Host.WaitFor("list lvChat: 1 rows\n  [0] Ann"), f.Host.Screen());
            f.Host.Row("lvChat", 0);
            Assert.True(f.Host.WaitFor("== page AppClient.Views.DialoguePage \"Ann\""), f.Host.Screen());
        }
    }
}
