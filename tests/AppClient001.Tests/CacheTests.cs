/*
 * Tests the merge and purge rules of the static session and operator caches by filling them with
 * sample items and checking what they read back. xUnit makes a new instance of the class for each
 * test, so the constructor resets the shared state first. The two helpers build sessions and
 * messages with predictable ticks. Each test then adds items, through one merge path or several,
 * and asserts which fields survive, which entries are dropped and what the ticks marks become.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppClient.Code;
using AppClient.Code.Models;
using Xunit;

namespace AppClient001.Tests
{
    /// <summary>
    /// The merge rules of the session and operator caches that SynchData's live sync relies on.
    /// The caches and Config are static: tests touching them share the "AppState" collection.
    /// </summary>
    [Collection("AppState")]
    public class CacheTests
    {
        /// <summary>
        /// Runs before every test. It points APPCLIENT_HOME at a shared temp folder and makes 7 the
        /// current operator. That id is the sender "7" of the echo test and the operator whose
        /// status is updated. It also empties both caches, so no test sees entries left by another.
        /// </summary>
        public CacheTests()
        {
            string home = Path.Combine(Path.GetTempPath(), "appclient001-tests");
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("APPCLIENT_HOME", home);
            Config.OperatorID = 7;
            SessionCacheManager.Clear();
            OperatorCacheManager.Clear();
        }

        /// <summary>
        /// sessionticks is id × 10, so session 1 carries 10. The first test expects GetMaxTicks to
        /// report that value.
        /// </summary>
        private static DummySessionItem Session(long id, DateTime access)
        {
            return new DummySessionItem() { sessionid = id, sessionticks = id * 10, status = 2, visitorname = "v" + id, lastaccesstime = access };
        }

        /// <summary>
        /// With the defaults (sender "1", state 0, no clientmsgid) this builds an incoming message
        /// unrelated to the current operator 7.
        /// </summary>
        private static MessageItem Msg(string id, long session, long ticks, string sender = "1", string clientmsgid = null, int state = 0)
        {
            return new MessageItem() { msgid = id, clientmsgid = clientmsgid, sessionid = session, ticks = ticks, sender = sender, state = state, msgtype = 1 };
        }

        [Fact]
        public void Sessions_merge_by_id_keeping_fields_the_update_lacks()
        {
            DateTime t = DateTime.Now;
            bool isnew = false;
            Assert.True(SessionCacheManager.AddSessionCacheModel(Session(1, t), ref isnew));
            Assert.True(isnew);

            isnew = false;
            // This update leaves visitorname, lastaccesstime and sessionticks at their defaults.
            // The asserts below expect the stored "v1", t and 10 to survive, while status and
            // currentoperator take the update's values.
            var update = new DummySessionItem() { sessionid = 1, status = 3, currentoperatorid = 7, currentoperator = "me" };
            SessionCacheManager.AddSessionCacheModel(update, ref isnew);
            Assert.False(isnew);

            var s = SessionCacheManager.GetCacheModel<DummySessionItem>(1L);
            Assert.Equal(3, s.status);
            Assert.Equal("me", s.currentoperator);
            Assert.Equal("v1", s.visitorname);
            Assert.Equal(t, s.lastaccesstime);
            Assert.Equal(10, s.sessionticks);

            // AddCacheModel merges an existing session the same way.
            SessionCacheManager.AddCacheModel(new DummySessionItem() { sessionid = 1, visitorname = "renamed" });
            Assert.Equal("renamed", SessionCacheManager.GetCacheModel<DummySessionItem>(1L).visitorname);
            Assert.Equal(3, SessionCacheManager.GetCacheModel<DummySessionItem>(1L).status);

            // Field updates from sync messages are converted to the property types; unknown names are skipped.
            SessionCacheManager.UpdateCacheModel<DummySessionItem>(new Dictionary<string, object>() { { "status", 0 }, { "lastgroupid", 4L }, { "lastmsg", "bye" }, { "nosuch", 1 } }, 1L);
            s = SessionCacheManager.GetCacheModel<DummySessionItem>(1L);
            Assert.Equal(0, s.status);
            Assert.Equal(4, s.lastgroupid);
            Assert.Equal("bye", s.lastmsg);
            // No update carried sessionticks, so the maximum is still session 1's value of 10.
            Assert.Equal(10, SessionCacheManager.GetMaxTicks<DummySessionItem>());
        }

        [Fact]
        public void Own_echo_replaces_the_local_copy_with_state_5()
        {
            // Trace: v1 is a visitor message at tick 100. local1 is the operator's own unsent copy
            // (sender 7, clientmsgid c1, state 1). other shares clientmsgid c1 but has sender 8.
            SessionCacheManager.AddCacheModel(Msg("v1", 1, 100));
            SessionCacheManager.AddCacheModel(Msg("local1", 1, 110, "7", "c1", 1));
            SessionCacheManager.AddCacheModel(Msg("other", 1, 115, "8", "c1", 1));

            // The server's echo (sender 7, clientmsgid c1) is expected to replace local1 and take
            // state 5. other stays, because its sender differs even though its clientmsgid
            // matches.
            SessionCacheManager.AddCacheModel(Msg("server1", 1, 120, "7", "c1", 0));
            var msgs = SessionCacheManager.GetMessageList(m => m.sessionid == 1).OrderBy(m => m.ticks).ToList();
            Assert.Equal(new[] { "v1", "other", "server1" }, msgs.Select(m => m.msgid).ToArray());
            Assert.Equal(5, msgs[2].state);

            // A message with no earlier local copy keeps its state; the same msgid overwrites.
            SessionCacheManager.AddCacheModel(Msg("server2", 1, 130, "7", "c2", 0));
            SessionCacheManager.AddCacheModel(Msg("v1", 1, 140));
            Assert.Equal(0, SessionCacheManager.GetCacheModel<MessageItem>("server2").state);
            Assert.Equal(140, SessionCacheManager.GetMaxTicks<MessageItem>());

            // Starting from mark 110, the messages with ticks above it are other (115), server1
            // (120), server2 (130) and v1 (140, after its overwrite). They come back in that order
            // and the mark moves to 140. A second call that finds nothing newer leaves the mark at
            // 140.
            long mark = 110;
            var shown = SessionCacheManager.GetDisplayMessages(m => m.sessionid == 1 && m.ticks > mark, ref mark);
            Assert.Equal(new[] { "other", "server1", "server2", "v1" }, shown.Select(m => m.msgid).ToArray());
            Assert.Equal(140, mark);
            SessionCacheManager.GetDisplayMessages(m => m.ticks > mark, ref mark);
            Assert.Equal(140, mark);
        }

        [Fact]
        public void Purges_drop_sessions_with_their_messages_tracks_and_transfers()
        {
            // Session 1 was last accessed four hours ago, so it is the only one older than the
            // three-hour cutoff. Its message m1, its track t1 and its transfer should go with it.
            // Session 2's transfer is still there, which makes the count 1.
            DateTime now = DateTime.Now;
            SessionCacheManager.AddCacheModel(Session(1, now.AddHours(-4)));
            SessionCacheManager.AddCacheModel(Session(2, now));
            SessionCacheManager.AddCacheModel(Session(3, now));
            SessionCacheManager.AddCacheModel(Msg("m1", 1, 1));
            SessionCacheManager.AddCacheModel(Msg("m2", 2, 2));
            SessionCacheManager.AddCacheModel(Msg("m3", 3, 3));
            SessionCacheManager.AddCacheModel(new TrackItem() { trackid = "t1", sessionid = 1, ticks = 5 });
            SessionCacheManager.AddCacheModel(new TransferItem() { sessionid = 1 });
            SessionCacheManager.AddCacheModel(new TransferItem() { sessionid = 2 });

            Assert.Equal(new List<long> { 1 }, SessionCacheManager.ClearTimeoutSessions(now.AddHours(-3)));
            Assert.Null(SessionCacheManager.GetCacheModel<DummySessionItem>(1L));
            Assert.Null(SessionCacheManager.GetCacheModel<MessageItem>("m1"));
            Assert.Empty(SessionCacheManager.GetTrackList());
            Assert.Equal(1, SessionCacheManager.GetCacheCount<TransferItem>());

            // clearsession from the server names ids as text; unknown ids are skipped.
            Assert.True(SessionCacheManager.ClearTimeOutSessions(new[] { "2", "99" }));
            Assert.Equal(new long[] { 3 }, SessionCacheManager.GetSessionList().Select(s => s.sessionid).ToArray());
            Assert.Equal(new[] { "m3" }, SessionCacheManager.GetMessageList().Select(m => m.msgid).ToArray());
            Assert.Equal(0, SessionCacheManager.GetCacheCount<TransferItem>());
        }

        [Fact]
        public void Operators_are_replaced_whole_and_status_updates_reach_the_cache()
        {
            // Unlike sessions, an operator added again is expected to replace the stored one
            // whole. Operator 5's second AddCacheModel gives no friendlyname, and the assert
            // expects null instead of "A".
            OperatorCacheManager.AddListToCache(new List<DummyOperatorItem>()
            {
                new DummyOperatorItem() { operatorid = 5, operatorname = "a", friendlyname = "A", status = 1 },
                new DummyOperatorItem() { operatorid = 7, operatorname = "me", avatar = "me.png", status = 1 },
            });
            OperatorCacheManager.AddCacheModel(new DummyOperatorItem() { operatorid = 5, operatorname = "a2" });
            var a = OperatorCacheManager.GetCacheModel<DummyOperatorItem>(5);
            Assert.Equal("a2", a.operatorname);
            Assert.Null(a.friendlyname);

            // operatorstatuschange: UpdateCacheModel<OperatorItem> writes the stored operator.
            OperatorCacheManager.UpdateCacheModel<OperatorItem>(new Dictionary<string, dynamic>() { { "status", 3 } }, 7L);
            OperatorCacheManager.UpdateCacheModel<OperatorItem>(new Dictionary<string, dynamic>() { { "status", 3 } }, 99L);
            Assert.Equal(3, OperatorCacheManager.GetCacheModel<DummyOperatorItem>(7).status);
            var views = OperatorCacheManager.GetCacheList<OperatorItem>(o => o.status == 3);
            Assert.Equal("me", Assert.Single(views).operatorname);
            // One stored operator is read back as DummyOperatorItem, OperatorItem and
            // SimpleOperatorItem. Each read is expected to show the same fields, here the avatar
            // from the first add.
            Assert.Equal("me.png", OperatorCacheManager.GetCacheModel<SimpleOperatorItem>(7).avatar);

            // Operator 5 was added before 7, but the test expects 7, the current
            // Config.OperatorID, first.
            Assert.Equal(new long[] { 7, 5 }, OperatorCacheManager.GetOperators().Select(o => o.operatorid).ToArray());
        }

        [Fact]
        public void A_cached_operator_is_read_by_id_as_the_sync_reads_it()
        {
            // The operator is stored as a DummyOperatorItem and read by id as an OperatorItem. The
            // null-conditional read makes a missing entry fail on the name assert rather than
            // throw.
            OperatorCacheManager.AddCacheModel(new DummyOperatorItem() { operatorid = 5, operatorname = "a", status = 2 });
            var view = OperatorCacheManager.GetCacheModel<OperatorItem>(5);
            Assert.Equal("a", view?.operatorname);
            Assert.Equal(2, view.status);
        }

        [Fact]
        public void A_refused_action_resets_the_cached_session_to_status_0()
        {
            // ResetSession is given the server's refusal text and is expected to set the cached
            // session's status from 3 to 0.
            SessionCacheManager.AddCacheModel(new DummySessionItem() { sessionid = 4, status = 3 });
            SessionCacheManager.ResetSession(4, "sessionid error");
            Assert.Equal(0, SessionCacheManager.GetCacheModel<DummySessionItem>(4L).status);
        }
    }
}
