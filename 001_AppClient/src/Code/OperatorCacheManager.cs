/*
 * Keeps three process-wide in-memory stores keyed by long id: operator records, operator groups
 * and roles, all guarded by one static ReaderWriterLockSlim. Each generic method picks its store
 * by the simple name of the type argument, so the caller selects the store through T, and a type
 * name that matches no case is ignored without error. Writers (Clear, AddCacheModel,
 * AddListToCache, UpdateCacheModel) take the write lock, and readers (GetCacheList, GetCacheModel)
 * take the read lock and return values produced by ChangeType or ConvertToModel(s).
 * OperatorBaseInfo, OperatorItem and SimpleOperatorItem have no store of their own and are built
 * from the operator records.
 */
using AppClient.Code.Common;
using AppClient.Code.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AppClient.Code
{
    /// <summary>
    /// 操作员缓存
    /// </summary>
    public class OperatorCacheManager
    {
        /// <summary>
        /// One lock covers all three dictionaries, so a writer on any store blocks readers of every
        /// store. A default ReaderWriterLockSlim does not allow recursion, so code running while
        /// one of these methods holds the lock must not call back into this class.
        /// </summary>
        private static ReaderWriterLockSlim _LockSlim = new ReaderWriterLockSlim();
        /// <summary>
        /// 操作员缓存
        /// </summary>
        private static Dictionary<long, DummyOperatorItem> OperatorCache = null;
        /// <summary>
        /// Groups are keyed by groupid, as AddCacheModel stores them.
        /// </summary>
        private static Dictionary<long, OperatorGroupItem> OperatorGroupCache = null;
        /// <summary>
        /// Roles are keyed by roleid.
        /// </summary>
        private static Dictionary<long, RoleItem> OperatorRoleCache = null;
        /// <summary>
        /// The dictionaries are created once here and are afterwards only emptied by Clear, never
        /// replaced.
        /// </summary>
        static OperatorCacheManager()
        {
            OperatorCache = new Dictionary<long, DummyOperatorItem>();
            OperatorGroupCache = new Dictionary<long, OperatorGroupItem>();
            OperatorRoleCache = new Dictionary<long, RoleItem>();
        }
        public static void Clear()
        {
            try
            {
                // All three stores are emptied under a single write lock, so a reader never sees
                // one store emptied while the others are still filled. Errors are logged and not
                // rethrown.
                _LockSlim.EnterWriteLock();
                OperatorCache.Clear();
                OperatorGroupCache.Clear();
                OperatorRoleCache.Clear();
            }
            catch (Exception ex)
            {
                LogHelper.Log("OperatorCacheManager-Clear:" + ex.ToString());
            }
            finally
            {
                _LockSlim.ExitWriteLock();
            }
        }
        /// <summary>
        /// Only the operator store is updated, in place through UpdateModel on the stored record.
        /// An id that is not cached is a no-op that still returns true. False means an exception
        /// was caught and logged.
        /// </summary>
        public static bool UpdateCacheModel<T>(Dictionary<String, dynamic> dicData, object key) where T : new()
        {
            _LockSlim.EnterWriteLock();
            try
            {
                // The case labels are compared against the type's simple name, so renaming a model
                // type disables its case without any compile error.
                switch (typeof(T).Name)
                {
                    case "DummyOperatorItem":
                        if (OperatorCache.ContainsKey(key.Check_Long()))
                        {
                            OperatorCache[key.Check_Long()].UpdateModel(dicData);
                        }
                        break;
                    // OperatorItem views are derived from operator records, so an update requested
                    // through that type also changes the underlying operator record.
                    case "OperatorItem":
                        if (OperatorCache.ContainsKey(key.Check_Long()))
                        {
                            OperatorCache[key.Check_Long()].UpdateModel(dicData);
                        }
                        break;
                    default:
                        break;
                }
                // True is returned even when the id was absent or T matched no case.
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("OperatorCacheManager-UpdateCacheModel:" + ex.ToString());
                return false;
            }
            finally
            {
                _LockSlim.ExitWriteLock();
            }
        }
        /// <summary>
        /// 将列表添加到缓存
        /// </summary>
        /// <param name="list"></param>
        public static void AddListToCache<T>(List<T> list) where T : new()
        {
            // A null or empty list does nothing.
            if (list == null || list.Count == 0) return;
            foreach (T item in list)
            {
                // Each item takes and releases the write lock separately, so readers can see a
                // partly added list. An exception from AddCacheModel stops the loop and leaves the
                // earlier items cached.
                AddCacheModel<T>(item);
            }
        }
        /// <summary>
        /// 获取操作员列表
        /// </summary>
        /// <returns></returns>
        public static List<T> GetCacheList<T>(Func<T, bool> whereFunc = null) where T : new()
        {
            // When the chosen store is empty, or T matches no case, the result is this empty list.
            List<T> baseInfos = new List<T>();
            _LockSlim.EnterReadLock();
            try
            {
                switch (typeof(T).Name)
                {
                    case "DummyOperatorItem":
                        // Returning early from inside the try still runs the finally block, so the
                        // read lock is released.
                        if (OperatorCache.Count == 0) return baseInfos;
                        // Stored types are returned through ChangeType on the whole list of
                        // values.
                        baseInfos = OperatorCache.Values.ToList().ChangeType<List<T>>();
                        break;
                    case "RoleItem":
                        if (OperatorRoleCache.Count == 0) return baseInfos;
                        baseInfos = OperatorRoleCache.Values.ToList().ChangeType<List<T>>();
                        break;
                    case "OperatorGroupItem":
                        if (OperatorGroupCache.Count == 0) return baseInfos;
                        baseInfos = OperatorGroupCache.Values.ToList().ChangeType<List<T>>();
                        break;
                    case "OperatorBaseInfo":
                        if (OperatorCache.Count == 0) return baseInfos;
                        // View types are mapped from the stored operator records with
                        // ConvertToModels.
                        baseInfos = OperatorCache.Values.ToList().ConvertToModels<T, DummyOperatorItem>();
                        break;
                    case "OperatorItem":
                        if (OperatorCache.Count == 0) return baseInfos;
                        baseInfos = OperatorCache.Values.ToList().ConvertToModels<T, DummyOperatorItem>();
                        break;
                    case "SimpleOperatorItem":
                        if (OperatorCache.Count == 0) return baseInfos;
                        baseInfos = OperatorCache.Values.ToList().ConvertToModels<T, DummyOperatorItem>();
                        break;
                    default:
                        break;
                }
                // The filter runs only on a non-empty list. It also runs while the read lock is
                // held, so it must not call the writing methods of this class.
                if (baseInfos != null && baseInfos.Count > 0)
                {
                    if (whereFunc != null)
                    {
                        baseInfos = baseInfos.Where(whereFunc).ToList();

                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, and the method returns whatever baseInfos
                // held at that point. If the filter threw, that is the unfiltered list.
                LogHelper.Log("OperatorCacheManager-GetCacheList:" + ex.ToString());
            }
            finally
            {
                _LockSlim.ExitReadLock();
            }
            return baseInfos;
        }

        /// <summary>
        /// Returns the SimpleOperatorItem views with the current operator (Config.OperatorID) moved
        /// to the front. The other items keep their relative order. For example, ids [5, 9, 3] with
        /// current operator 9 become [9, 5, 3]. If the current operator is not present, the list is
        /// left unchanged.
        /// </summary>
        public static List<SimpleOperatorItem> GetOperators()
        {
            List<SimpleOperatorItem> ret = GetCacheList<SimpleOperatorItem>();
            int curopindex = -1;
            // Only the first matching id is moved.
            for (int i = 0; i < ret.Count; i++)
            {
                if (ret[i].operatorid == Config.OperatorID)
                {
                    curopindex = i;
                    break;
                }
            }
            if (curopindex > -1)
            {
                SimpleOperatorItem curitem = ret[curopindex];
                ret.RemoveAt(curopindex);
                ret.Insert(0, curitem);
            }
            return ret;
        }

        /// <summary>
        /// 添加角色信息至缓存
        /// </summary>
        /// <param name="item"></param>
        public static bool AddCacheModel<T>(T item) where T : new()
        {
            // A null item returns false without taking the lock.
            if (item == null) return false;
            _LockSlim.EnterWriteLock();
            try
            {
                // Performs an upsert by id: an existing entry is replaced, otherwise a new one is
                // added. Only DummyOperatorItem, RoleItem and OperatorGroupItem can be stored. Any
                // other T, including the view types, falls to default, stores nothing and still
                // returns true.
                switch (typeof(T).Name)
                {
                    case "DummyOperatorItem":
                        var operfo = item.ChangeType<DummyOperatorItem>();
                        // If the conversion yields null, nothing is stored, but the method still
                        // returns true.
                        if (operfo == null) break;
                        if (OperatorCache.ContainsKey(operfo.operatorid))
                        {
                            OperatorCache[operfo.operatorid] = operfo;
                        }
                        else
                        {
                            OperatorCache.Add(operfo.operatorid, operfo);
                        }
                        break;
                    case "RoleItem":
                        var roleItem = item.ChangeType<RoleItem>();
                        if (roleItem == null) break;
                        if (OperatorRoleCache.ContainsKey(roleItem.roleid))
                        {
                            OperatorRoleCache[roleItem.roleid] = roleItem;
                        }
                        else
                        {
                            OperatorRoleCache.Add(roleItem.roleid, roleItem);
                        }
                        break;
                    case "OperatorGroupItem":
                        var groupItem = item.ChangeType<OperatorGroupItem>();
                        if (groupItem == null) break;
                        if (OperatorGroupCache.ContainsKey(groupItem.groupid))
                        {
                            OperatorGroupCache[groupItem.groupid] = groupItem;
                        }
                        else
                        {
                            OperatorGroupCache.Add(groupItem.groupid, groupItem);
                        }
                        break;
                    default:
                        break;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this one lets exceptions reach the caller, and through
                // it AddListToCache, after the finally block has released the lock.
                throw ex;
            }
            finally
            {
                _LockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// 获取缓存中的数据
        /// </summary>
        /// <returns></returns>
        public static T GetCacheModel<T>(long id) where T : new()
        {
            // Stays default(T), which is null for classes, when the id is missing, T matches no
            // case or an exception is logged.
            T result = default(T);
            _LockSlim.EnterReadLock();
            try
            {
                switch (typeof(T).Name)
                {
                    case "DummyOperatorItem":
                        if (OperatorCache == null || !OperatorCache.ContainsKey(id)) return result;
                        result = OperatorCache[id].ChangeType<T>();
                        break;
                    case "RoleItem":
                        if (OperatorRoleCache == null || !OperatorRoleCache.ContainsKey(id)) return result;
                        result = OperatorRoleCache[id].ChangeType<T>();
                        break;
                    case "OperatorGroupItem":
                        if (OperatorGroupCache == null || !OperatorGroupCache.ContainsKey(id)) return result;
                        result = OperatorGroupCache[id].ChangeType<T>();
                        break;
                    case "OperatorBaseInfo":
                        if (OperatorCache == null || !OperatorCache.ContainsKey(id)) return result;
                        // OperatorBaseInfo, OperatorItem and SimpleOperatorItem are built from the
                        // stored operator record rather than kept in their own dictionary.
                        result = OperatorCache[id].ChangeType<DummyOperatorItem>().ConvertToModel<T>();
                        break;
                    case "OperatorItem":
                        if (OperatorCache == null || !OperatorCache.ContainsKey(id)) return result;
                        result = OperatorCache[id].ChangeType<DummyOperatorItem>().ConvertToModel<T>();
                        break;
                    case "SimpleOperatorItem":
                        if (OperatorCache == null || !OperatorCache.ContainsKey(id)) return result;
                        result = OperatorCache[id].ChangeType<DummyOperatorItem>().ConvertToModel<T>();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Lookup errors are logged and swallowed, and the caller receives default(T).
                LogHelper.Log("OperatorCacheManager-GetCacheModel:" + ex.ToString());
            }
            finally
            {
                _LockSlim.ExitReadLock();
            }
            return result;
        }
    }
}
