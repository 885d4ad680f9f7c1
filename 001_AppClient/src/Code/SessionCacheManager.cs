/*
 * Keeps an in-memory, process-wide store of sessions, messages, tracks, transfers and cloud tasks
 * in five static dictionaries, all guarded by one ReaderWriterLockSlim. Generic methods choose a
 * dictionary by comparing typeof(T).Name with a fixed set of class names and convert between T and
 * the stored type with ChangeType, while the typed methods work on one dictionary directly.
 * Writers take the write lock and readers the read lock, and each method releases it in a finally
 * block, early returns included. Exceptions are caught, logged through LogHelper and turned into
 * false, an empty or partial result, or default(T). Clearing a session by id or by timeout also
 * drops that session's messages, tracks and transfer in the same locked pass.
 */
using AppClient.Code.Common;
using AppClient.Code.Models;
using Plugin.Notifications;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
namespace AppClient.Code
{
    /// <summary>
    /// Static-only holder: all state lives in the static fields below, so every caller in the
    /// process shares the same caches.
    /// </summary>
    public class SessionCacheManager
    {
        /// <summary>
        /// One lock covers all five dictionaries, so a write to any cache blocks readers of every
        /// cache. The parameterless constructor gives a no-recursion lock, and the whereFunc
        /// predicates below run while it is held, so a predicate that calls back into this class
        /// would make the lock throw.
        /// </summary>
        private static ReaderWriterLockSlim _LockSlim = new ReaderWriterLockSlim();
        /// <summary>
        /// Sessions keyed by their numeric sessionid.
        /// </summary>
        private static Dictionary<long, DummySessionItem> SessionCache = null;
        /// <summary>
        /// Messages keyed by msgid; AddCacheModel can also drop entries that share a clientmsgid
        /// with an incoming message.
        /// </summary>
        private static Dictionary<string, MessageItem> MessageCache = null;
        /// <summary>
        /// Tracks keyed by trackid; each track's sessionid is what the timeout clean-up matches on.
        /// </summary>
        private static Dictionary<string, TrackItem> TrackCache = null;
        /// <summary>
        /// Keyed by the session id, so at most one transfer per session is kept and adding another
        /// for the same session replaces it.
        /// </summary>
        private static Dictionary<long, TransferItem> TransferCache = null;
        /// <summary>
        /// Cloud tasks keyed by their string id.
        /// </summary>
        private static Dictionary<string, DummyCloudTaskItem> CloudTaskCache = null;

        /// <summary>
        /// Runs once before any static member is used, so the dictionaries are already created when
        /// any method below touches them.
        /// </summary>
        static SessionCacheManager()
        {
            SessionCache = new Dictionary<long, DummySessionItem>();
            MessageCache = new Dictionary<string, MessageItem>();
            TrackCache = new Dictionary<string, TrackItem>();
            TransferCache = new Dictionary<long, TransferItem>();
            CloudTaskCache = new Dictionary<string, DummyCloudTaskItem>();
        }

        /// <summary>
        /// Empties all five caches inside one write lock, so no reader can see some caches emptied
        /// while others still hold data.
        /// </summary>
        public static void Clear()
        {
            try
            {
                _LockSlim.EnterWriteLock();
                SessionCache.Clear();
                MessageCache.Clear();
                TrackCache.Clear();
                TransferCache.Clear();
                CloudTaskCache.Clear();
            }
            catch (Exception ex)
            {
                // Errors are only logged; the caller gets no signal that the clear failed.
                LogHelper.Log("SessionCacheManager-Clear:" + ex.ToString());
            }
            finally
            {
                _LockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// Inserts or updates one item in the cache matching T. Returns false only for a null item
        /// or a thrown exception; an unrecognised T, or a ChangeType result of null, stores nothing
        /// and still returns true.
        /// </summary>
        public static bool AddCacheModel<T>(T item) where T : new()
        {
            if (item == null) return false;

            _LockSlim.EnterWriteLock();
            try
            {
                // Dispatch uses the simple type name only, so a class with one of these names in
                // another namespace would take the same branch.
                switch (typeof(T).Name)
                {
                    case "DummySessionItem":
                        var session = item.ChangeType<DummySessionItem>();
                        if (session != null)
                        {
                            // An existing session is merged rather than replaced: the cached
                            // object stays in the dictionary and the incoming item is passed to
                            // MergeModel.
                            if (SessionCache.ContainsKey(session.sessionid))
                            {
                                SessionCache[session.sessionid].MergeModel(item);
                            }
                            else
                            {
                                SessionCache.Add(session.sessionid, session);
                            }
                        }
                        break;

                    case "MessageItem":

                        var msg = item.ChangeType<MessageItem>();
                        if (msg != null)
                        {
                            // Extra step only for a message with a non-empty clientmsgid whose
                            // sender equals Config.OperatorID as a string, and only when the cache
                            // already holds messages.
                            if (MessageCache.Keys.Count > 0 && !string.IsNullOrEmpty(msg.clientmsgid) && (string.Compare(msg.sender, Config.OperatorID.ToString()) == 0))
                            {
                                // Collects the msgids of cached messages from the same sender with
                                // the same clientmsgid and a state above 0. Example: cached "a"
                                // (clientmsgid "c1", state 2) and incoming "b" (clientmsgid "c1")
                                // gives ["a"]; "a" is removed and "b" is stored. The ids go into a
                                // list first because removing from the dictionary while
                                // enumerating Values would throw.
                                var fakeids = MessageCache.Values.Where(m => string.Compare(m.clientmsgid, msg.clientmsgid) == 0 && m.state > 0 && (string.Compare(m.sender, Config.OperatorID.ToString()) == 0)).Select(m => m.msgid).ToList();
                                foreach (string msgid in fakeids)
                                {
                                    MessageCache.Remove(msgid);
                                }

                                // When at least one earlier entry was dropped, the incoming
                                // message's state is set to 5 before it is stored; otherwise its
                                // own state is kept.
                                if (fakeids.Count > 0) msg.state = 5;
                            }

                            // Unlike sessions, a message with an existing msgid replaces the
                            // cached entry outright.
                            if (MessageCache.ContainsKey(msg.msgid))
                            {
                                MessageCache[msg.msgid] = msg;
                            }
                            else
                            {
                                MessageCache.Add(msg.msgid, msg);
                            }

                        }
                        break;

                    case "TrackItem":
                        var track = item.ChangeType<TrackItem>();
                        if (track != null)
                        {
                            // Tracks are replaced whole by trackid, not merged.
                            if (TrackCache.ContainsKey(track.trackid))
                            {
                                TrackCache[track.trackid] = track;
                            }
                            else
                            {
                                TrackCache.Add(track.trackid, track);
                            }
                        }
                        break;

                    case "TransferItem":
                        var transfer = item.ChangeType<TransferItem>();
                        if (transfer != null)
                        {
                            // Because the key is the session id, a second transfer for the same
                            // session overwrites the first.
                            if (TransferCache.ContainsKey(transfer.sessionid))
                            {
                                TransferCache[transfer.sessionid] = transfer;
                            }
                            else
                            {
                                TransferCache.Add(transfer.sessionid, transfer);
                            }
                        }
                        break;

                    case "DummyCloudTaskItem":
                        var task = item.ChangeType<DummyCloudTaskItem>();
                        if (task != null)
                        {
                            if (CloudTaskCache.ContainsKey(task.id))
                            {
                                CloudTaskCache[task.id] = task;
                            }
                            else
                            {
                                CloudTaskCache.Add(task.id, task);
                            }
                        }
                        break;

                    // Types with no branch fall through here and the method still reports true.
                    default: break;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("SessionCacheManager-AddCacheModel:" + ex.ToString());
                return false;
            }
            finally
            {
                _LockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// Applies the field values in dicData to one cached item found by key, through its
        /// UpdateModel. Only sessions, messages and cloud tasks are handled; any other T, or a key
        /// not present, changes nothing and still returns true.
        /// </summary>
        public static bool UpdateCacheModel<T>(Dictionary<string, object> dicData, object key) where T : new()
        {
            _LockSlim.EnterWriteLock();
            try
            {
                switch (typeof(T).Name)
                {
                    case "DummySessionItem":
                        // The key is converted with Check_Long for sessions and Check_String for
                        // the string-keyed caches, so the passed key must convert to that cache's
                        // key type.
                        if (SessionCache.ContainsKey(key.Check_Long()))
                        {
                            SessionCache[key.Check_Long()].UpdateModel(dicData);
                        }
                        break;

                    case "MessageItem":
                        if (MessageCache.ContainsKey(key.Check_String()))
                        {
                            MessageCache[key.Check_String()].UpdateModel(dicData);
                        }
                        break;

                    case "DummyCloudTaskItem":
                        if (CloudTaskCache.ContainsKey(key.Check_String()))
                        {
                            CloudTaskCache[key.Check_String()].UpdateModel(dicData);
                        }
                        break;
                    default: break;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("SessionCacheManager-UpdateCacheModel:" + ex.ToString());
                return false;
            }
            finally
            {
                _LockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns a new list of the items in the cache matching T, converted with ChangeType and
        /// optionally filtered. A T with no branch gives an empty list, and a conversion that
        /// yields null is returned as null.
        /// </summary>
        public static List<T> GetCacheList<T>(Func<T, bool> whereFunc = null) where T : new()
        {
            var model = new List<T>();
            _LockSlim.EnterReadLock();
            try
            {
                switch (typeof(T).Name)
                {
                    case "DummySessionItem":
                        // An empty cache returns early; the finally block still releases the read
                        // lock.
                        if (SessionCache.Count == 0) return model;
                        model = SessionCache.Values.ToList().ChangeType<List<T>>();
                        break;

                    case "MessageItem":
                        if (MessageCache.Count == 0) return model;
                        model = MessageCache.Values.ToList().ChangeType<List<T>>();
                        break;

                    case "TrackItem":
                        if (TrackCache.Count == 0) return model;
                        model = TrackCache.Values.ToList().ChangeType<List<T>>();
                        break;

                    case "TransferItem":
                        if (TransferCache.Count == 0) return model;
                        model = TransferCache.Values.ToList().ChangeType<List<T>>();
                        break;

                    case "DummyCloudTaskItem":
                        if (CloudTaskCache.Count == 0) return model;
                        model = CloudTaskCache.Values.ToList().ChangeType<List<T>>();
                        break;
                    default:
                        break;
                }

                // The filter runs after conversion, so the predicate receives items already typed
                // as T.
                if (model != null && model.Count > 0)
                {
                    if (whereFunc != null)
                    {
                        model = model.Where(whereFunc).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the list is returned in whatever state it had reached, which may
                // be the unfiltered one.
                LogHelper.Log("SessionCacheManager-GetCacheList:" + ex.ToString());
            }
            finally
            {
                _LockSlim.ExitReadLock();
            }

            return model;
        }

        /// <summary>
        /// Typed read of sessions without ChangeType; the returned list is new, so adding or
        /// removing list elements does not change which sessions are cached.
        /// </summary>
        public static List<DummySessionItem> GetSessionList(Func<DummySessionItem, bool> whereFunc = null)
        {
            var model = new List<DummySessionItem>();
            _LockSlim.EnterReadLock();
            try
            {
                if (SessionCache.Count == 0)
                {
                    return model;
                }
                // ToList copies the values while the read lock is held, so later writes to the
                // cache do not disturb the caller's enumeration.
                return whereFunc == null ? SessionCache.Values.ToList() : SessionCache.Values.Where(whereFunc).ToList();
            }
            catch (Exception ex)
            {
                // On an exception the empty list created at the top is returned.
                LogHelper.Log("SessionCacheManager-GetSessionList:" + ex.ToString());
            }
            finally
            {
                _LockSlim.ExitReadLock();
            }

            return model;
        }

        /// <summary>
        /// Same pattern as GetSessionList, over the message cache.
        /// </summary>
        public static List<MessageItem> GetMessageList(Func<MessageItem, bool> whereFunc = null)
        {
            var model = new List<MessageItem>();
            _LockSlim.EnterReadLock();
            try
            {
                if (MessageCache.Count == 0)
                {
                    return model;
                }
                return whereFunc == null ? MessageCache.Values.ToList() : MessageCache.Values.Where(whereFunc).ToList();
            }
            catch (Exception ex)
            {
                LogHelper.Log("SessionCacheManager-GetMessageList:" + ex.ToString());
            }
            finally
            {
                _LockSlim.ExitReadLock();
            }

            return model;
        }

        /// <summary>
        /// Same pattern as GetSessionList, over the track cache.
        /// </summary>
        public static List<TrackItem> GetTrackList(Func<TrackItem, bool> whereFunc = null)
        {
            var model = new List<TrackItem>();
            _LockSlim.EnterReadLock();
            try
            {
                if (TrackCache.Count == 0)
                {
                    return model;
                }
                return whereFunc == null ? TrackCache.Values.ToList() : TrackCache.Values.Where(whereFunc).ToList();
            }
            catch (Exception ex)
            {
                LogHelper.Log("SessionCacheManager-GetTrackList:" + ex.ToString());
            }
            finally
            {
                _LockSlim.ExitReadLock();
            }

            return model;
        }

        /// <summary>
        /// Removes every session the predicate matches and returns true on success; unlike the
        /// timeout methods, this leaves that session's messages, tracks and transfer in their
        /// caches.
        /// </summary>
        public static bool RemoveDummySessionItem(Func<DummySessionItem, bool> whereFunc)
        {
            _LockSlim.EnterWriteLock();

            try
            {
                // An empty cache returns true without running the predicate at all.
                if (SessionCache.Count == 0)
                {
                    return true;
                }

                // Ids are collected into a list before removal, since removing while enumerating
                // Values would throw.
                var sessionids = SessionCache.Values.Where(whereFunc).Select(m => m.sessionid).ToList();
                foreach (var sessionid in sessionids)
                {
                    if (SessionCache.ContainsKey(sessionid))
                        SessionCache.Remove(sessionid);
                }

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("SessionCacheManager-RemoveDummySessionItem:" + ex.ToString());
                return false;
            }
            finally
            {
                _LockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes every message the predicate matches; true on success or when the cache is empty,
        /// false after a logged exception.
        /// </summary>
        public static bool RemoveMessageItem(Func<MessageItem, bool> whereFunc)
        {
            _LockSlim.EnterWriteLock();

            try
            {
                if (MessageCache.Count == 0)
                {
                    return true;
                }

                var msgids = MessageCache.Values.Where(whereFunc).Select(m => m.msgid).ToList();
                foreach (string msgid in msgids)
                {
                    if (MessageCache.ContainsKey(msgid))
                        MessageCache.Remove(msgid);
                }

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("SessionCacheManager-RemoveMessageItem:" + ex.ToString());
                return false;
            }
            finally
            {
                _LockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes every transfer the predicate matches; entries are found by their sessionid,
        /// which is also the dictionary key.
        /// </summary>
        public static bool RemoveTransferItem(Func<TransferItem, bool> whereFunc)
        {
            _LockSlim.EnterWriteLock();

            try
            {
                if (TransferCache.Count == 0)
                {
                    return true;
                }

                var sessionids = TransferCache.Values.Where(whereFunc).Select(m => m.sessionid).ToList();
                foreach (var sessionid in sessionids)
                {
                    if (TransferCache.ContainsKey(sessionid))
                        TransferCache.Remove(sessionid);
                }

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("SessionCacheManager-RemoveTransferItem:" + ex.ToString());
                return false;
            }
            finally
            {
                _LockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns the messages that pass whereFunc in ascending ticks order and writes the largest
        /// tick of that result to maxticks. Example: matches with ticks 30, 10, 20 come back as 10,
        /// 20, 30 and maxticks becomes 30. When nothing matches, maxticks keeps the caller's value.
        /// </summary>
        public static List<MessageItem> GetDisplayMessages(Func<MessageItem, bool> whereFunc, ref long maxticks)
        {
            var result = new List<MessageItem>();
            _LockSlim.EnterReadLock();

            try
            {
                if (MessageCache.Count == 0)
                {
                    return result;
                }

                // OrderBy is stable, so messages with equal ticks keep their dictionary order; the
                // ascending order is what makes the last element the maximum. A null whereFunc
                // makes Where throw, which is logged and yields an empty list.
                result = MessageCache.Values.Where(whereFunc).OrderBy(m => m.ticks).ToList();
                if (result.Count > 0)
                {
                    maxticks = result[result.Count - 1].ticks;
                }

            }
            catch (Exception ex)
            {
                LogHelper.Log("SessionCacheManager-GetDisplayMessages:" + ex.ToString());
            }
            finally
            {
                _LockSlim.ExitReadLock();
            }

            return result;
        }

        /// <summary>
        /// Same as GetDisplayMessages for tracks: ascending by ticks, and maxticks is updated only
        /// when at least one track matches.
        /// </summary>
        public static List<TrackItem> GetDisplayTracks(Func<TrackItem, bool> whereFunc, ref long maxticks)
        {
            var result = new List<TrackItem>();
            _LockSlim.EnterReadLock();

            try
            {
                if (TrackCache.Count == 0)
                {
                    return result;
                }

                result = TrackCache.Values.Where(whereFunc).OrderBy(t => t.ticks).ToList();
                if (result.Count > 0)
                {
                    maxticks = result[result.Count - 1].ticks;
                }

            }
            catch (Exception ex)
            {
                LogHelper.Log("SessionCacheManager-GetDisplayTracks:" + ex.ToString());
            }
            finally
            {
                _LockSlim.ExitReadLock();
            }

            return result;
        }

        /// <summary>
        /// Looks up one item by key and returns it converted with ChangeType. The result is
        /// default(T) when the cache is empty, the key is absent, or T is not one of the four
        /// handled names; TransferItem has no branch here.
        /// </summary>
        public static T GetCacheModel<T>(object key) where T : new()
        {
            T model = default(T);

            _LockSlim.EnterReadLock();
            try
            {
                switch (typeof(T).Name)
                {
                    case "DummySessionItem":
                        // An empty cache returns before the key is converted.
                        if (SessionCache.Count == 0) return model;
                        if (SessionCache.ContainsKey(key.Check_Long()))
                        {
                            model = SessionCache[key.Check_Long()].ChangeType<T>();
                        }
                        break;

                    case "MessageItem":
                        if (MessageCache.Count == 0) return model;
                        if (MessageCache.ContainsKey(key.Check_String()))
                        {
                            model = MessageCache[key.Check_String()].ChangeType<T>();
                        }
                        break;

                    case "TrackItem":
                        if (TrackCache.Count == 0) return model;
                        if (TrackCache.ContainsKey(key.Check_String()))
                        {
                            model = TrackCache[key.Check_String()].ChangeType<T>();
                        }
                        break;

                    case "DummyCloudTaskItem":
                        if (CloudTaskCache.Count == 0) return model;
                        if (CloudTaskCache.ContainsKey(key.Check_String()))
                        {
                            model = CloudTaskCache[key.Check_String()].ChangeType<T>();
                        }
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("SessionCacheManager-GetCacheModel:" + ex.ToString());
            }
            finally
            {
                _LockSlim.ExitReadLock();
            }

            return model;
        }

        /// <summary>
        /// Session-only insert or merge without ChangeType. isnew is set to true only when a new
        /// entry is added and is never set back to false, so the caller must pass it in as false.
        /// </summary>
        public static bool AddSessionCacheModel(DummySessionItem item, ref bool isnew)
        {
            if (item == null) return false;

            _LockSlim.EnterWriteLock();
            try
            {
                if (SessionCache.ContainsKey(item.sessionid))
                {
                    // When the session exists, the cached instance stays the dictionary value and
                    // item is only passed to MergeModel.
                    SessionCache[item.sessionid].MergeModel(item);
                }
                else
                {
                    isnew = true;
                    SessionCache.Add(item.sessionid, item);
                }

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("SessionCacheManager-AddSessionCacheModel:" + ex.ToString());
                return false;
            }
            finally
            {
                _LockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// Same as the overload above but without reporting whether the session was new;
        /// ResetSession uses it to store a re-read session.
        /// </summary>
        public static bool AddSessionCacheModel(DummySessionItem item)
        {
            if (item == null) return false;

            _LockSlim.EnterWriteLock();
            try
            {
                if (SessionCache.ContainsKey(item.sessionid))
                {
                    SessionCache[item.sessionid].MergeModel(item);
                }
                else
                {
                    SessionCache.Add(item.sessionid, item);
                }

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("SessionCacheManager-AddSessionCacheModel:" + ex.ToString());
                return false;
            }
            finally
            {
                _LockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes the sessions whose ids are given as strings, together with their messages,
        /// tracks and transfer. Returns true only if the whole loop finishes; a null array or a
        /// conversion error is logged and gives false. Its name differs from ClearTimeoutSessions
        /// only in letter case.
        /// </summary>
        public static bool ClearTimeOutSessions(string[] sids)
        {
            bool isexe = false;
            _LockSlim.EnterWriteLock();
            try
            {
                long sessionid = 0;
                for (int i = 0; i < sids.Length; i++)
                {
                    // Each id is converted with Check_Long; an id not in SessionCache is skipped
                    // entirely, so messages or tracks still cached under it are kept.
                    sessionid = sids[i].Check_Long();
                    if (!SessionCache.ContainsKey(sessionid))
                    {
                        continue;
                    }

                    SessionCache.Remove(sessionid);
                    // Message ids for this session are collected before removal so the dictionary
                    // is not changed while being enumerated.
                    var msgids = MessageCache.Values.Where(m => m.sessionid == sessionid).Select(m => m.msgid).ToList();
                    foreach (var msgid in msgids)
                    {
                        if (MessageCache.ContainsKey(msgid)) MessageCache.Remove(msgid);
                    }

                    // Tracks of the session are gathered by their sessionid field and removed the
                    // same way.
                    var trackids = TrackCache.Values.Where(t => t.sessionid == sessionid).Select(t => t.trackid).ToList();
                    foreach (var trackid in trackids)
                    {
                        if (TrackCache.ContainsKey(trackid))
                        {
                            TrackCache.Remove(trackid);
                        }
                    }

                    // Transfers are keyed by sessionid, so this finds at most one entry.
                    var sid = TransferCache.Values.Where(t => t.sessionid == sessionid).Select(t => t.sessionid).ToList();
                    foreach (var id in sid)
                    {
                        if (TransferCache.ContainsKey(id))
                        {
                            TransferCache.Remove(id);
                        }
                    }
                }

                isexe = true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("SessionCacheManager-ClearTimeOutSessions:" + ex.ToString());
            }
            finally
            {
                _LockSlim.ExitWriteLock();
            }

            return isexe;
        }

        /// <summary>
        /// Removes every session whose lastaccesstime is at or before timeout, with its messages,
        /// tracks and transfer, and returns the removed ids. A session accessed exactly at timeout
        /// is removed, one accessed a tick later is kept. No matches give an empty list; an
        /// exception before selection returns null.
        /// </summary>
        public static List<long> ClearTimeoutSessions(DateTime timeout)
        {
            List<long> timeoutsession = null;
            _LockSlim.EnterWriteLock();
            try
            {
                //过滤掉已经超时的session
                timeoutsession = SessionCache.Values.Where(m => m.lastaccesstime <= timeout).Select(m => m.sessionid).ToList();
                if (timeoutsession == null || timeoutsession.Count == 0)
                {
                    return timeoutsession;
                }

                foreach (long sessionid in timeoutsession)
                {
                    // The ids were taken from SessionCache under the same write lock, so they are
                    // still present when removal begins.
                    if (!SessionCache.ContainsKey(sessionid))
                    {
                        continue;
                    }

                    SessionCache.Remove(sessionid);
                    // Same cascade as ClearTimeOutSessions: messages, then tracks, then the
                    // transfer with this session id.
                    var msgids = MessageCache.Values.Where(m => m.sessionid == sessionid).Select(m => m.msgid).ToList();
                    foreach (var msgid in msgids)
                    {
                        if (MessageCache.ContainsKey(msgid)) MessageCache.Remove(msgid);
                    }

                    var trackids = TrackCache.Values.Where(t => t.sessionid == sessionid).Select(t => t.trackid).ToList();
                    foreach (var trackid in trackids)
                    {
                        if (TrackCache.ContainsKey(trackid))
                        {
                            TrackCache.Remove(trackid);
                        }
                    }

                    var sid = TransferCache.Values.Where(t => t.sessionid == sessionid).Select(t => t.sessionid).ToList();
                    foreach (var id in sid)
                    {
                        if (TransferCache.ContainsKey(id))
                        {
                            TransferCache.Remove(id);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After a failure midway, the returned list still holds every selected id,
                // including ones not yet removed.
                LogHelper.Log("SessionCacheManager-ClearTimeoutSessions:" + ex.ToString());
            }
            finally
            {
                _LockSlim.ExitWriteLock();
            }

            return timeoutsession;
        }

        /// <summary>
        /// Returns the largest tick in one cache: sessionticks for sessions, ticks for messages and
        /// tracks. Empty caches and any other T, including TransferItem and DummyCloudTaskItem,
        /// give 0.
        /// </summary>
        public static long GetMaxTicks<T>() where T : new()
        {
            long maxticks = 0;

            _LockSlim.EnterReadLock();
            try
            {
                switch (typeof(T).Name)
                {
                    case "DummySessionItem":
                        // The count check is needed because Max throws on an empty sequence.
                        if (SessionCache.Count > 0)
                        {
                            maxticks = SessionCache.Values.Max(w => w.sessionticks);
                        }
                        break;

                    case "MessageItem":
                        if (MessageCache.Count > 0)
                        {
                            maxticks = MessageCache.Values.Max(w => w.ticks);
                        }
                        break;

                    case "TrackItem":
                        if (TrackCache.Count > 0)
                        {
                            maxticks = TrackCache.Values.Max(w => w.ticks);
                        }
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("SessionCacheManager-GetMaxTicks:" + ex.ToString());
            }
            finally
            {
                _LockSlim.ExitReadLock();
            }

            return maxticks;
        }

        /// <summary>
        /// Returns the largest ticks among one session's messages, or 0 when it has none. Example:
        /// messages of session 7 with ticks 100 and 250 give 250, and a session with no messages
        /// gives 0.
        /// </summary>
        public static long GetMessageMaxTicks(long sessionid)
        {
            long maxticks = 0;
            _LockSlim.EnterReadLock();
            try
            {
                if (MessageCache.Count == 0)
                {
                    return 0;
                }

                // Filtering first and checking the count keeps Max from running on an empty
                // sequence.
                var models = MessageCache.Values.Where(m => m.sessionid == sessionid).ToList();
                if (models.Count == 0)
                {
                    return 0;
                }

                maxticks = models.Max(w => w.ticks);
            }
            catch (Exception ex)
            {
                LogHelper.Log("SessionCacheManager-GetMessageMaxTicks:" + ex.ToString());
            }
            finally
            {
                _LockSlim.ExitReadLock();
            }

            return maxticks;
        }

        /// <summary>
        /// Counts the cached items of type T that pass the optional predicate. Only TransferItem is
        /// handled; any other T returns 0.
        /// </summary>
        public static int GetCacheCount<T>(Func<T, bool> whereFunc = null) where T : new()
        {
            var count = 0;

            _LockSlim.EnterReadLock();
            try
            {
                List<T> caches = new List<T>();
                switch (typeof(T).Name)
                {
                    case "TransferItem":
                        if (TransferCache.Count == 0) return count;
                        caches = TransferCache.Values.ToList().ChangeType<List<T>>();
                        break;
                    default:
                        break;
                }

                if (caches != null && caches.Count > 0)
                {
                    if (whereFunc != null)
                    {
                        caches = caches.Where(whereFunc).ToList();
                    }
                }

                // A conversion that yields null counts as 0.
                count = caches == null ? 0 : caches.Count;
            }
            catch (Exception ex)
            {
                LogHelper.Log("SessionCacheManager-GetCacheCount:" + ex.ToString());
            }
            finally
            {
                _LockSlim.ExitReadLock();
            }
            return count;
        }

        /// <summary>
        /// Updates one cached session after an error for it. It takes no lock itself; each called
        /// method locks on its own, so the entry may change between the re-read and the update.
        /// </summary>
        public static void ResetSession(long sessionid,string error)
        {
            Dictionary<string, object> dicData = null;
            // Only an exact, case-sensitive match of the error text leads to re-reading the
            // session; any other text goes to the else branch.
            if (string.Compare("status error", error) == 0)
            {
                // SynchCommonData.GetSession runs with no cache lock held.
                var item = SynchCommonData.GetSession(sessionid);
                if (item == null)
                {

                    // When the session cannot be re-read, or for any other error, status is set to
                    // 0 on the cached entry.
                    dicData = new Dictionary<string, object>();
                    dicData.Add("status", EnumStatus.IsFinished);
                    UpdateCacheModel<DummySessionItem>(dicData, sessionid);
                }
                else
                {
                    // The re-read session is merged into the cached entry, or added if it is no
                    // longer cached.
                    SessionCacheManager.AddSessionCacheModel(item);
                }
            }
            else
            {
                // Any other error marks the cached session with EnumStatus.IsFinished; if the
                // session is not cached, UpdateCacheModel changes nothing.
                dicData = new Dictionary<string, object>();
                dicData.Add("status", EnumStatus.IsFinished);
                UpdateCacheModel<DummySessionItem>(dicData, sessionid);
            }
        }
    }
}
