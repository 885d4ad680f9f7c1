/*
 * Drives the app's chat screens end to end. The tests tap and type through the fixture's Host
 * while posting as a visitor to OperatorServer's /visitor endpoints. OpenChat is the shared setup:
 * it logs in, lets a visitor open a session, optionally writes as that visitor, then opens the
 * chat from the waiting list. The checks read the app's screen lines through WaitFor and Screen,
 * and the server's record of the session through the fixture's Call on state/session/<id>. Each
 * test builds and disposes its own fixture.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using AppClient.Code;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace AppClient001.Tests
{
    /// <summary>Issues 7 and 8: the visitor lists, the chat and what its messages do, with a visitor writing through OperatorServer.</summary>
    [Collection("AppState")]
    public class ChatTests
    {
        static readonly HttpClient Http = new HttpClient();
        /// <summary>
        /// These same fixed bytes are uploaded as every file in these tests, whatever its name or
        /// extension. The picture-saving test compares the saved file against them.
        /// </summary>
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");

        /// <summary>A visitor's POST to OperatorServer's /visitor/… endpoints; <paramref name="file"/> goes as {name, base64}.</summary>
        static JToken Visitor(AppFixture f, string path, object body, string file = null, byte[] bytes = null)
        {
            // A null body becomes an empty object, so the name and base64 fields can still be
            // added. When a file name is given, the bytes must be non-null for the base64
            // conversion.
            var jo = JObject.FromObject(body ?? new { });
            if (file != null) { jo["name"] = file; jo["base64"] = Convert.ToBase64String(bytes); }
            var answer = JObject.Parse(Http.PostAsync(f.Url + "visitor/" + path, new StringContent(jo.ToString(), Encoding.UTF8, "application/json"))
                .Result.Content.ReadAsStringAsync().Result);
            // The server's reply envelope must report no error. The whole answer is used as the
            // failure message, and only its Data part is returned.
            Assert.False((bool)answer["IsError"], answer.ToString());
            return answer["Data"];
        }

        /// <summary>Logs in, lets a visitor open a chat, and opens it from the waiting list's popup.</summary>
        static long OpenChat(AppFixture f, Action<long> visitorWrites)
        {
            // Registered before logging in, so the app can get an IKeyboardHelper from
            // DependencyService once the dialogue page runs.
            DependencyService.Register<IKeyboardHelper, Host001.Keyboard>();
            f.LogIn();
            long sid = (long)Visitor(f, "open", new { name = "Tom" })["sessionid"];
            // The visitor's messages are sent before the app opens the chat, so they are already
            // waiting on the server.
            visitorWrites(sid);
            Assert.True(f.Host.WaitFor("list lvWait: 1 rows"), f.Host.Screen());
            // Selecting row 0 brings up the waiting list's popup, where btnDialogue opens the
            // chat.
            f.Host.Row("lvWait", 0);
            f.Host.Tap("btnDialogue");
            Assert.True(f.Host.WaitFor("== page AppClient.Views.DialoguePage \"Tom\""), f.Host.Screen());
            return sid;
        }

        /// <summary>
        /// These are the messages as the server stores them, used to check what the app actually
        /// sent.
        /// </summary>
        static JArray Messages(AppFixture f, long sid) => (JArray)f.Call("state/session/" + sid)["messages"];

        /// <summary>Accepts the open chat and leaves its page for the main page.</summary>
        static void AcceptAndLeave(AppFixture f)
        {
            // The action buttons sit behind the 更多 control, so it has to be tapped before
            // btnAccept.
            f.Host.Tap("更多");
            f.Host.Tap("btnAccept");
            Assert.True(f.Host.WaitFor("alice accepted the chat"), f.Host.Screen());
            f.Host.Back();
            Assert.StartsWith("== page AppClient.Pages.MainPage", f.Host.Screen());
        }

        [Fact]
        public void A_waiting_chat_is_opened_accepted_answered_closed_and_rated()
        {
            using var f = new AppFixture();
            long sid = OpenChat(f, s => Visitor(f, s + "/text", new { text = "Hello, 1+1?" }));
            Assert.True(f.Host.WaitFor("label: Hello, 1+1?"), f.Host.Screen());
            f.Host.Tap("更多");
            f.Host.Tap("btnAccept");
            Assert.True(f.Host.WaitFor("alice accepted the chat"), f.Host.Screen());
            f.Host.Type("entMessage", "Sure, 1+1=2[微笑]");
            f.Host.Tap("btnSend");
            // The test waits until the server holds a msgtype 2 message. The app's text "Sure,
            // 1+1=2[微笑]" is expected to arrive with the [微笑] token replaced by an img tag with
            // ctag "face" and a src of the server url plus Web/faces/qq/0.png.
            Assert.True(f.Host.WaitFor(_ => Messages(f, sid).Any(m => (int)m["msgtype"] == 2)), f.Host.Screen());
            Assert.Equal("Sure, 1+1=2<img ctag=\"face\" src=\"" + f.Url + "Web/faces/qq/0.png\">", (string)Messages(f, sid).Last(m => (int)m["msgtype"] == 2)["text"]);
            Assert.Contains("label: Sure, 1+1=2", f.Host.Screen());

            f.Host.Tap("更多");
            f.Host.Tap("btnShut");
            // After btnShut the dialogue page should show 对话已结束, and only then is the rating
            // button tapped.
            Assert.True(f.Host.WaitFor("label: 对话已结束"), f.Host.Screen());
            f.Host.Tap("btnScore");
            Assert.True(f.Host.WaitFor("invited the visitor to rate"), f.Host.Screen());
            // The server's own record of the session must show scoreinvited as 1, not just the
            // message on screen.
            Assert.Equal(1, (int)f.Call("state/session/" + sid)["scoreinvited"]);
            f.Host.Back();
            f.Host.Tap("已离开");
            // The closed chat is expected to appear as Tom's row on the 已离开 tab's list.
            Assert.True(f.Host.WaitFor("list lvAway: 1 rows\n  [0] Tom"), f.Host.Screen());
        }

        [Fact]
        public void An_accepted_chat_stays_listed_on_the_chats_page_and_opens_again_from_there()
        {
            using var f = new AppFixture();
            long sid = OpenChat(f, s => { });
            AcceptAndLeave(f);
            f.Host.Menu();
            f.Host.Tap("对话");
            Assert.True(f.Host.WaitFor("list lvChat: 1 rows\n  [0] Tom"), f.Host.Screen());
            Visitor(f, sid + "/text", new { text = "Are you there?" });
            // The visitor writes after the operator has left the chat. The chats list row is first
            // expected as "[0] Tom | …", then with the new text followed by the operator name.
            Assert.True(f.Host.WaitFor("[0] Tom | ") && f.Host.WaitFor("Are you there? | alice"), f.Host.Screen());
            f.Host.Row("lvChat", 0);
            Assert.True(f.Host.WaitFor("== page AppClient.Views.DialoguePage \"Tom\""), f.Host.Screen());
            Assert.True(f.Host.WaitFor("label: Are you there?"), f.Host.Screen());
        }

        [Fact]
        public void With_push_off_a_message_in_the_background_gives_a_notification_and_no_sound()
        {
            using var f = new AppFixture();
            long sid = OpenChat(f, s => { });
            AcceptAndLeave(f);
            f.Host.Menu();
            f.Host.Tap("消息提醒");
            try
            {
                // Toggling this switch turns off background push. Sleep then sends the app to the
                // background before the visitor writes.
                f.Host.Toggle("接收后台推送通知");
                f.Host.Sleep();
                // Only the lines printed after this index are checked for "~~ play", so sounds
                // from earlier in the test don't count.
                int before = f.Host.Printed.Count;
                Visitor(f, sid + "/text", new { text = "Hello?" });
                // The notification text is String19 formatted with the count 1 for the one unread
                // message.
                Assert.True(f.Host.WaitFor(_ => f.Host.Printed.Contains("~~ notification ChatDesk: " + string.Format(AppClient.Res.Main.String19, 1))), f.Host.Screen());
                Assert.DoesNotContain(f.Host.Printed.Skip(before), l => l.StartsWith("~~ play"));
            }
            finally { f.Host.Resume(); Config.ReceivePush = 1; }
        }

        /// <summary>
        /// Each row gives the visitor endpoint, a JSON body (single quotes, which JObject.Parse
        /// accepts), an optional file name and a text expected on screen. For images it is part of
        /// the file url. For voice and video it is the bubble's tap target.
        /// </summary>
        [Theory]
        [InlineData("text", "{'text':'plain words'}", null, "label: plain words")]
        [InlineData("image", "{}", "shot.png", "/files/temps/")]
        [InlineData("file", "{}", "notes.txt", "label: notes.txt")]
        [InlineData("voice", "{}", "hi.wav", "tap -: speakLeft.png")]
        [InlineData("video", "{}", "clip.mp4", "tap -: https://localhost")]
        [InlineData("card", "{'title':'Blue shirt'}", null, "label: Blue shirt")]
        [InlineData("link", "{'url':'https://shop.example/p2','title':'Red shoes','description':'On sale'}", null, "label: Red shoes\nlabel: On sale")]
        public void Each_kind_of_visitor_message_shows_its_content(string kind, string body, string file, string shown)
        {
            using var f = new AppFixture();
            OpenChat(f, s => Visitor(f, s + "/" + kind, JObject.Parse(body), file, Png));
            Assert.True(f.Host.WaitFor(shown), f.Host.Screen());
        }

        [Fact]
        public void An_image_picked_from_a_file_reaches_the_server_and_shows()
        {
            using var f = new AppFixture();
            // mine.png is written under Home/media before btnImg is tapped. The test then expects
            // the server to receive an image message with contenttype 1.
            Directory.CreateDirectory(Path.Combine(f.Home, "media"));
            File.WriteAllBytes(Path.Combine(f.Home, "media", "mine.png"), Png);
            long sid = OpenChat(f, s => { });
            f.Host.Tap("btnImg");
            Assert.True(f.Host.WaitFor(_ => Messages(f, sid).Any(m => (int)m["contenttype"] == 1)), f.Host.Screen());
            // The server stores the uploaded file's name as the message text. The bubble's tap
            // target is expected to be that name under Account/1000/files/temps/.
            string name = (string)Messages(f, sid).Last(m => (int)m["contenttype"] == 1)["text"];
            Assert.True(f.Host.WaitFor("tap slContent: " + f.Url + "Account/1000/files/temps/" + name), f.Host.Screen());
        }

        [Fact]
        public void A_picture_saved_from_its_bubble_lands_in_the_pictures_folder()
        {
            using var f = new AppFixture();
            string name = null;
            // The visitor's image post returns the stored file name in content. It is captured
            // inside OpenChat, before the chat page opens.
            OpenChat(f, s => name = (string)Visitor(f, s + "/image", null, "shot.png", Png)["content"]);
            f.Host.Tap(f.Url + "Account/1000/files/temps/" + name);
            Assert.True(f.Host.WaitFor("== page AppClient.Views.PictureViewPage"), f.Host.Screen());
            f.Host.Tap("保存");
            // The picture is expected under Home/media/Pictures with the same name and exactly the
            // uploaded bytes.
            string saved = Path.Combine(f.Home, "media", "Pictures", name);
            Assert.True(f.Host.WaitFor(_ => File.Exists(saved)), f.Host.Screen());
            Assert.Equal(Png, File.ReadAllBytes(saved));
        }

        [Fact]
        public void Voice_and_video_messages_open_their_players()
        {
            using var f = new AppFixture();
            OpenChat(f, s => { Visitor(f, s + "/voice", null, "hi.wav", Png); Visitor(f, s + "/video", null, "clip.mp4", Png); });
            Assert.True(f.Host.WaitFor("tap -: speakLeft.png"), f.Host.Screen());
            f.Host.Tap("speakLeft.png");
            Assert.True(f.Host.WaitFor("~~ play audio"), f.Host.Screen());
            // The clip ends by itself: the next tap plays it again rather than stopping it.
            Assert.True(f.Host.WaitFor("tap -: speakLeft.png", 5), f.Host.Screen());
            f.Host.Tap("speakLeft.png");
            Assert.True(f.Host.WaitFor("~~ play audio"), f.Host.Screen());

            // Tapping the control named by the faces image url should open VideoPage. The player
            // is expected to start on a file under Account/1000/files/temps/.
            f.Host.Tap(f.Url + "Web/faces/qq/0.png");
            Assert.True(f.Host.WaitFor("== page AppClient.Views.VideoPage"), f.Host.Screen());
            Assert.True(f.Host.WaitFor("~~ play video " + f.Url + "Account/1000/files/temps/"), f.Host.Screen());
        }

        [Fact]
        public void A_long_press_copies_the_bubble_text()
        {
            using var f = new AppFixture();
            OpenChat(f, s => Visitor(f, s + "/text", new { text = "Copy me" }));
            Assert.True(f.Host.WaitFor("label: Copy me"), f.Host.Screen());
            // The long press is expected to put the bubble text on Host001's clipboard and show
            // the String69 toast.
            f.Host.Hold("Copy me");
            Assert.Equal("Copy me", Host001.Clipboard.Text);
            Assert.Contains("~~ toast " + AppClient.Res.Main.String69, f.Host.Screen());
        }
    }
}
