/*
 * Converts operator and account permission bit masks, held as long values, to and from
 * comma-separated lists of enum member names. It also sets, clears and tests single permissions.
 * Each enum member acts as a flag that is ANDed or ORed with the mask. The member named all is
 * left out when building or parsing strings.
 */
using AppClient.Code.Common;
using System;

namespace AppClient.Code
{
    /// <summary>
    /// 权限处理辅助类
    /// </summary>
    public class PermissionHelper
    {
        /// <summary>
        /// 获取管理员权限字符串
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetAccountPermissionString(long value)
        {
            string str = string.Empty;
            // A member is listed when it shares any bit with value, so a multi-bit member matches
            // even on a partial overlap. A zero-valued member never matches. The result ends with
            // a trailing comma, for example "a,b,", and is empty when no bit matches.
            foreach (EnumAccountPermission item in Enum.GetValues(typeof(EnumAccountPermission)))
            {
                if (((long)item & value) > 0 && item != EnumAccountPermission.all)
                {
                    str += item.ToString() + ",";
                }
            }
            return str;
        }
        /// <summary>
        /// 获取操作员权限字符串
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetOperatorPermissionString(long value)
        {
            // Same walk as for account permissions, applied to the operator enum. The output is
            // what GetOperatorPermission parses back.
            string str = string.Empty;
            foreach (EnumOperatorPermission item in Enum.GetValues(typeof(EnumOperatorPermission)))
            {
                if (((long)item & value) > 0 && item != EnumOperatorPermission.all)
                {
                    str += item.ToString() + ",";
                }
            }
            return str;
        }

        /// <summary>
        /// 获取Int权限
        /// </summary>
        /// <param name="permissionstr"></param>
        /// <returns></returns>
        public static long GetOperatorPermission(string permissionstr)
        {
            long intvalue = 0;
            // Empty entries are dropped, so the trailing comma produced by
            // GetOperatorPermissionString round-trips. A null argument throws on Split.
            string[] ss = permissionstr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (ss.Length > 0)
            {
                EnumOperatorPermission target = EnumOperatorPermission.k0;
                foreach (string j in ss)
                {
                    // Enum.Parse is case-sensitive and throws ArgumentException on an unknown
                    // name, which aborts the whole parse instead of skipping that entry.
                    target = GetTarget(j);
                    // Zero-valued members, all, and members already present are skipped. Skipping
                    // a duplicate does not change the result, because OR is idempotent.
                    if ((long)target != 0 && target != EnumOperatorPermission.all && !CheckPermission(intvalue, target))
                    {
                        intvalue = AddPermission(intvalue, target);
                    }
                }
            }
            return intvalue;
        }
        /// <summary>
        /// 将字符串权限转为枚举
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static EnumOperatorPermission GetTarget(string name)
        {
            return (EnumOperatorPermission)Enum.Parse(typeof(EnumOperatorPermission), name);
        }

        public static EnumOperatorPermission GetTarget(long value)
        {
            // A plain cast does not validate the value, so any long yields an enum value even if
            // no member is defined for it.
            return (EnumOperatorPermission)value;
        }

        /// <summary>
        /// 移除权限
        /// </summary>
        /// <param name="value"></param>
        /// <param name="permission"></param>
        /// <returns></returns>
        public static long RemovePermission(long value, EnumOperatorPermission permission)
        {
            // Clears the permission's bits and keeps the rest. For example, value 0b1011 with
            // permission 0b0010 gives 0b1001.
            return value & ~(long)permission;
        }
        /// <summary>
        /// 移除权限
        /// </summary>
        /// <param name="value"></param>
        /// <param name="permission"></param>
        /// <returns></returns>
        public static long RemovePermission(long value, long permission)
        {
            return value & ~permission;
        }
        /// <summary>
        /// 添加权限
        /// </summary>
        /// <param name="value">原值</param>
        /// <param name="permission">权限</param>
        /// <returns></returns>
        public static long AddPermission(long value, EnumOperatorPermission permission)
        {
            // Sets the permission's bits. For example, 0b1001 with permission 0b0100 gives 0b1101.
            return value | (long)permission;
        }
        public static long AddPermission(long value, long permission)
        {
            return (value | permission);
        }
        /// <summary>
        /// 权限校验
        /// </summary>
        /// <param name="value"></param>
        /// <param name="permission"></param>
        /// <returns></returns>
        public static bool CheckPermission(long value, EnumOperatorPermission permission)
        {
            // Any shared bit counts as granted, so a permission made of several bits passes when
            // only one of them is set.
            return (value & (long)permission) > 0;
        }

        public static bool CheckPermission(EnumOperatorPermission value, EnumOperatorPermission permission)
        {
            return ((long)value & (long)permission) > 0;
        }

        public static bool CheckAccountPermission(EnumAccountPermission value, EnumAccountPermission permission)
        {
            // Uses the same any-shared-bit test, applied to account permissions.
            return ((long)value & (long)permission) > 0;
        }
    }
}
