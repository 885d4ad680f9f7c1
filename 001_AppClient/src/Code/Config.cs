/*
 * Keeps the client's login session, account identity, server addresses and notification
 * preferences as static properties of Config, each persisted through UserSettings under a key
 * string defined in Consts. Most getters answer from a static cache field and go to storage only
 * while that field still holds its unset mark (0, -1 or an empty string), and setters write both
 * storage and the field. The URL properties are rebuilt on each read by joining WebURL or
 * ServerURL with AccountID, so those values must be set before the URLs are used. Consts also
 * turns bracketed emoticon names in message text into image tags using a map built on first use.
 * FastReplyCacheManger fetches the quick-reply lists from ServerURL once and keeps them in static
 * lists.
 */
using System;
using System.Web;
using Xamarin.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading;
using AppClient.Code.Models;
using AppClient.Code.Common;

namespace AppClient.Code
{
    /// <summary>
    /// Static-only holder with no instance state, so every page reading Config sees the same values
    /// for the life of the process, and every value passed to a setter is also handed to
    /// UserSettings.
    /// </summary>
    public class Config
    {
        #region -----------本地参数-----------
        /// <summary>
        /// Cache fields for the numeric properties below. A value of 0 doubles as "not loaded yet",
        /// so when the stored value really is 0 each get goes back to UserSettings; the result is
        /// the same and only the read repeats.
        /// </summary>
        private static long _AccountID = 0, _AccountPermission = 0, _OperatorID = 0, _LoginTicks = 0, _GroupID = 0, _RoleID = 0, _Permission = 0;
        private static string _OperatorName = string.Empty, _OperatorRole = string.Empty, _Avatar = string.Empty;
        private static int _LoginStatus = 0;
        private static long _SID = 0;
        /// <summary>
        /// String caches use the empty string as their "not loaded" mark in the same way, so a
        /// stored empty or null value is fetched from UserSettings again on every get.
        /// </summary>
        private static string _HistoryPWD = string.Empty, _ClientPWD = string.Empty;
        /// <summary>
        /// 设备唯一编号
        /// </summary>
        public static string DeviceToken
        {
            // Unlike the properties below, DeviceToken keeps no cache field: every get and set
            // goes straight to UserSettings.
            set { UserSettings.Set<string>(Consts.Param_Client_DeviceToken, value); }
            get { return UserSettings.Get<string>(Consts.Param_Client_DeviceToken); }
        }

        /// <summary>
        /// 客服帐户ID
        /// </summary>
        public static long AccountID
        {
            set
            {
                // The cache is updated before storage here. The setters from Permission onward
                // write storage first, so if UserSettings.Set threw, those would keep the old
                // cached value while this one would already hold the new value.
                _AccountID = value;
                UserSettings.Set<long>(Consts.Param_Client_AccountID, value);
            }
            get
            {
                // Lazy load: the first get, or any get while the field is 0, pulls the stored ID;
                // after that the field answers without touching storage.
                if (_AccountID == 0)
                {
                    _AccountID = UserSettings.Get<long>(Consts.Param_Client_AccountID);
                }
                return _AccountID;
            }
        }

        public static long AccountPermission
        {
            set
            {
                _AccountPermission = value;
                UserSettings.Set<long>(Consts.Param_Client_AccountPermission, value);
            }
            get
            {
                if (_AccountPermission == 0)
                {
                    _AccountPermission = UserSettings.Get<long>(Consts.Param_Client_AccountPermission);
                }
                return _AccountPermission;
            }
        }
        /// <summary>
        /// 客服坐席ID
        /// </summary>
        public static long OperatorID
        {
            set
            {
                _OperatorID = value;
                UserSettings.Set<long>(Consts.Param_Client_OperatorID, value);
            }
            get
            {
                if (_OperatorID == 0)
                {
                    _OperatorID = UserSettings.Get<long>(Consts.Param_Client_OperatorID);
                }
                return _OperatorID;
            }
        }

        public static long LoginTicks
        {
            set
            {
                _LoginTicks = value;
                UserSettings.Set<long>(Consts.Param_Client_LoginTicks, value);
            }
            get
            {
                if (_LoginTicks == 0)
                {
                    _LoginTicks = UserSettings.Get<long>(Consts.Param_Client_LoginTicks);
                }
                return _LoginTicks;
            }
        }

        /// <summary>
        /// 客服所属部门ID
        /// </summary>
        public static long GroupID
        {
            set
            {
                _GroupID = value;
                UserSettings.Set<long>(Consts.Param_Client_GroupID, value);
            }
            get
            {
                if (_GroupID == 0)
                {
                    _GroupID = UserSettings.Get<long>(Consts.Param_Client_GroupID);
                }
                return _GroupID;
            }
        }

        /// <summary>
        /// 所属角色ID
        /// </summary>
        public static long RoleID
        {
            set
            {
                _RoleID = value;
                UserSettings.Set<long>(Consts.Param_Client_RoleID, value);
            }
            get
            {
                if (_RoleID == 0)
                {
                    _RoleID = UserSettings.Get<long>(Consts.Param_Client_RoleID);
                }
                return _RoleID;
            }
        }

        /// <summary>
        /// 权限齿轮之和
        /// </summary>
        public static long Permission
        {
            set
            {
                // Storage is written before the cache, the order every cached setter from here to
                // the end of the class uses.
                UserSettings.Set<long>(Consts.Param_Client_Permission, value);
                _Permission = value;
            }
            get
            {
                if (_Permission == 0)
                {
                    _Permission = UserSettings.Get<long>(Consts.Param_Client_Permission);
                }
                return _Permission;
            }
        }

        /// <summary>
        /// 客服坐席名称
        /// </summary>
        public static string OperatorName
        {
            set
            {
                UserSettings.Set<string>(Consts.Param_Client_OperatorName, value);
                _OperatorName = value;
            }
            get
            {
                // Setting OperatorName to "" or null stores that value, but the next get still
                // sees an empty cache and returns whatever UserSettings gives back for the key.
                if (string.IsNullOrEmpty(_OperatorName))
                {
                    _OperatorName = UserSettings.Get<string>(Consts.Param_Client_OperatorName);
                }
                return _OperatorName;
            }
        }
        /// <summary>
        /// 客服坐席角色名称
        /// </summary>
        public static string OperatorRole
        {
            set
            {
                UserSettings.Set<string>(Consts.Param_Client_OperatorRole, value);
                _OperatorRole = value;
            }
            get
            {
                if (string.IsNullOrEmpty(_OperatorRole))
                {
                    _OperatorRole = UserSettings.Get<string>(Consts.Param_Client_OperatorRole);
                }
                return _OperatorRole;
            }
        }

        /// <summary>
        /// 客服头像
        /// </summary>
        public static string Avatar
        {
            set
            {
                UserSettings.Set<string>(Consts.Param_Client_Avatar, value);
                _Avatar = value;
            }
            get
            {
                if (string.IsNullOrEmpty(_Avatar))
                {
                    _Avatar = UserSettings.Get<string>(Consts.Param_Client_Avatar);
                }
                return _Avatar;
            }
        }
        /// <summary>
        /// 登录用户状态
        /// </summary>
        public static int LoginStatus
        {
            set
            {
                UserSettings.Set<int>(Consts.Param_Client_Status, value);
                _LoginStatus = value;
            }
            get
            {
                // LoginStatus uses 0 as its not-loaded mark, so a status of 0 is always fetched
                // from storage rather than served from the cache.
                if (_LoginStatus == 0)
                {
                    _LoginStatus = UserSettings.Get<int>(Consts.Param_Client_Status);
                }
                return _LoginStatus;
            }
        }

        /// <summary>
        /// 登录产生SID
        /// </summary>
        public static long SID
        {
            set
            {
                UserSettings.Set<long>(Consts.Param_Client_SID, value);
                _SID = value;
            }
            get
            {
                if (_SID == 0)
                {
                    _SID = UserSettings.Get<long>(Consts.Param_Client_SID);
                }
                return _SID;
            }
        }

        /// <summary>
        /// 历史记录查看口令
        /// </summary>
        public static string HistoryPWD
        {
            set
            {
                UserSettings.Set<string>(Consts.Param_Client_HistoryPWD, value);
                _HistoryPWD = value;
            }
            get
            {
                if (string.IsNullOrEmpty(_HistoryPWD))
                {
                    _HistoryPWD = UserSettings.Get<string>(Consts.Param_Client_HistoryPWD);
                }
                return _HistoryPWD;
            }
        }

        public static string ClientPWD
        {
            set
            {
                UserSettings.Set<string>(Consts.Param_Client_ClientPWD, value);
                _ClientPWD = value;
            }
            get
            {
                if (string.IsNullOrEmpty(_ClientPWD))
                {
                    _ClientPWD = UserSettings.Get<string>(Consts.Param_Client_ClientPWD);
                }
                return _ClientPWD;
            }
        }
        /// <summary>
        /// UUID
        /// </summary>
        public static string ClientID
        {
            get
            {
                // Generated on demand: the first read finds no stored ID, creates a GUID formatted
                // with "n" (32 hex digits, no hyphens) and saves it, so later reads find it in
                // UserSettings instead of making a new one.
                string clientid = UserSettings.Get<string>(Consts.Param_Client_ClientID);
                if (string.IsNullOrEmpty(clientid))
                {
                    clientid = Guid.NewGuid().ToString("n");
                    UserSettings.Set<string>(Consts.Param_Client_ClientID, clientid);
                }
                return clientid;
            }
        }
        public static string EncryptKey = "ENC_KEY_";
        /// <summary>
        /// 图片上传文件大小(1M)
        /// </summary>
        public static long Pic_Size_Max = 1024 * 1024;
        /// <summary>
        /// 附件文件大小(6M)
        /// </summary>
        public static long Doc_Size_Max = 1024 * 1024 * 6;
        /// <summary>
        /// 语音消息上传文件大小(2M)
        /// </summary>
        public static long Voice_Size_Max = 1024 * 1024 * 2;
        /// <summary>
        /// 系统初始化是否成功
        /// </summary>
        public static bool InitSuccess = false;
        /// <summary>
        /// 运行状态(是否在线接收消息)
        /// </summary>
        public static int RunState
        {
            set
            {
                // RunState keeps no cache field; each get reads UserSettings directly, so it
                // returns whatever value was last stored under that key.
                UserSettings.Set<int>(Consts.Param_Client_RunState, value);
            }
            get
            {
                return UserSettings.Get<int>(Consts.Param_Client_RunState);
            }
        }
        /// <summary>
        /// 服务端开放接口地址(服务器)
        /// </summary>
        public static string ServerURL
        {
            set
            {
                UserSettings.Set<string>(Consts.Param_Client_ServerURL, value);
                _ServerURL = value;
            }
            get
            {
                // ServerURL is the base for DownloadURL, AvatarURL and the quick-reply request in
                // FastReplyCacheManger. Each of these appends a path with no separator, so the
                // stored value needs a trailing '/'.
                if (string.IsNullOrEmpty(_ServerURL))
                {
                    _ServerURL = UserSettings.Get<string>(Consts.Param_Client_ServerURL);
                }
                return _ServerURL;
            }
        }

        public static string ServiceURL = "http://localhost:50977/";
        private static string _ServerURL = string.Empty;
        /// <summary>
        /// 账户网站地址
        /// </summary>
        public static string WebURL
        {
            set
            {
                UserSettings.Set<string>(Consts.Param_Client_WebURL, value);
                _WebURL = value;
            }
            get
            {
                // WebURL is the base for UploadURL, StyleURL, FaceURL, ServerDomain and the
                // emoticon image links built in Consts.FaceToURL. Each of these appends a path
                // directly, so the stored value needs a trailing '/'.
                if (string.IsNullOrEmpty(_WebURL))
                {
                    _WebURL = UserSettings.Get<string>(Consts.Param_Client_WebURL);
                }
                return _WebURL;
            }
        }
        private static string _WebURL = string.Empty;
        /// <summary>
        /// 应用升级地址
        /// </summary>
        public static string UpdateURL
        {
            set
            {
                UserSettings.Set<string>(Consts.Param_Client_UpdateURL, value);
                _UpdateURL = value;
            }
            get
            {
                if (string.IsNullOrEmpty(_UpdateURL))
                {
                    _UpdateURL = UserSettings.Get<string>(Consts.Param_Client_UpdateURL);
                }
                return _UpdateURL;
            }
        }

        private static string _UpdateURL = string.Empty;
        /// <summary>
        /// 服务器域名
        /// </summary>
        public static string ServerDomain
        {
            get
            {
                // Computed on every read from WebURL, not ServerURL, with no cache of its own.
                return CheckData.GetDomain(WebURL);
            }
        }

        /// <summary>
        /// 账户文件上传地址
        /// </summary>
        public static string UploadURL
        {
            get
            {
                // Rebuilt on every read from the current WebURL and AccountID. For AccountID 12
                // the appended part is "Account/12/files/temps/"; if AccountID is still 0 the path
                // contains "Account/0/".
                return WebURL + "Account/" + AccountID + "/files/temps/";
            }
        }
        /// <summary>
        /// 账户样式地址
        /// </summary>
        public static string StyleURL
        {
            get
            {
                // Same layout as UploadURL with the "styles" folder, for example
                // "Account/12/files/styles/" for account 12.
                return WebURL + "Account/" + AccountID + "/files/styles/";
            }
        }
        /// <summary>
        /// 账户自定义界面地址
        /// </summary>
        public static string FaceURL
        {
            get
            {
                // Depends only on WebURL; no account segment is added.
                return WebURL + "Web/";
            }
        }
        /// <summary>
        /// 账户消息文件下载地址
        /// </summary>
        public static string DownloadURL
        {
            get
            {
                // Built on ServerURL rather than WebURL; the handler path is fixed and carries no
                // account ID.
                return ServerURL + "API/Share/download.ashx";
            }
        }
        /// <summary>
        /// 账户头像地址
        /// </summary>
        public static string AvatarURL
        {
            get
            {
                // Unlike UploadURL and StyleURL, this joins the account path onto ServerURL, so it
                // follows changes to ServerURL, not WebURL.
                return ServerURL + "Account/" + AccountID + "/files/avatars/";
            }
        }

        #endregion

        #region -----------从服务器获取参数-----------
        /// <summary>
        /// 客户与客服聊天类型[0:仅客服,1:仅ValShort,2:仅客户]
        /// </summary>
        public static int ChatTypeBest_O { set; get; }
        /// <summary>
        /// 客户与客服聊天类型[0:仅客服,1:仅ValShort,2:仅客户]
        /// </summary>
        public static int ChatTypeBest_V { set; get; }
        /// <summary>
        /// 客户与客服聊天类型[0:仅客服,1:仅ValShort,2:仅客户]
        /// </summary>
        public static int ChatTypeGood_O { set; get; }
        /// <summary>
        /// 客户与客服聊天类型[0:仅客服,1:仅ValShort,2:仅客户]
        /// </summary>
        public static int ChatTypeGood_V { set; get; }
        /// <summary>
        /// 客户与客服聊天类型[0:仅客服,1:仅ValShort,2:仅客户]
        /// </summary>
        public static int ChatTypeNormal_O { set; get; }
        /// <summary>
        ///客户与客服聊天类型[0:仅客服,1:仅ValShort,2:仅客户]
        /// </summary>
        public static int ChatTypeNormal_V { set; get; }

        /// <summary>
        /// Parses three "V,O" number pairs, one per tier (best, good, normal), into the six
        /// ChatType properties: the first number goes to the _V property and the second to the _O
        /// property.
        /// </summary>
        public static void SetChatType(string best, string good, string normal)
        {
            try
            {
                // Defaults are written before any check, so every call resets all six values (best
                // 10, good 3, normal 1 for both members of each pair), even when the inputs are
                // then rejected.
                ChatTypeBest_V = ChatTypeBest_O = 10;
                ChatTypeGood_V = ChatTypeGood_O = 3;
                ChatTypeNormal_V = ChatTypeNormal_O = 1;

                // All three strings must be present; if any one is null or empty, none is parsed
                // and every tier keeps its default.
                if (string.IsNullOrEmpty(best)
                    || string.IsNullOrEmpty(good)
                    || string.IsNullOrEmpty(normal))
                {
                    return;
                }

                // RemoveEmptyEntries drops blanks, so "5,,2" still yields two parts. For "5,2",
                // Best_V gets Check_Int("5") and Best_O gets Check_Int("2").
                string[] arr = best.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Only an exact pair is used: "5" or "5,2,7" leaves this tier at its defaults
                // while the other tiers are still parsed.
                if (arr.Length == 2)
                {
                    ChatTypeBest_V = CheckData.Check_Int(arr[0]);
                    ChatTypeBest_O = CheckData.Check_Int(arr[1]);
                }

                arr = good.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (arr.Length == 2)
                {
                    ChatTypeGood_V = CheckData.Check_Int(arr[0]);
                    ChatTypeGood_O = CheckData.Check_Int(arr[1]);
                }

                arr = normal.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (arr.Length == 2)
                {
                    ChatTypeNormal_V = CheckData.Check_Int(arr[0]);
                    ChatTypeNormal_O = CheckData.Check_Int(arr[1]);
                }

            }
            catch (Exception ex)
            {
                // Any exception during parsing is logged and swallowed; tiers already parsed keep
                // their new values and the rest keep the defaults set above.
                LogHelper.Log("Config-SetChatType:" + ex.ToString());
            }
        }
        /// <summary>
        /// 允许查看影响字段
        /// </summary>
        public static string CustomerVisibleFields
        {
            set
            {
                UserSettings.Set<string>(Consts.Param_Client_CustomerVisibleFields, value);
                _CustomerVisibleFields = value;
            }
            get
            {
                if (string.IsNullOrEmpty(_CustomerVisibleFields))
                {
                    _CustomerVisibleFields = UserSettings.Get<string>(Consts.Param_Client_CustomerVisibleFields);
                }
                return _CustomerVisibleFields;
            }
        }
        private static string _CustomerVisibleFields = string.Empty;
        /// <summary>
        /// 客户字段与名称
        /// </summary>
        public static string CustomerFieldsName
        {
            set
            {
                UserSettings.Set<string>(Consts.Param_Client_CustomerFieldsName, value);
                _CustomerFieldsName = value;
            }
            get
            {
                if (string.IsNullOrEmpty(_CustomerFieldsName))
                {
                    _CustomerFieldsName = UserSettings.Get<string>(Consts.Param_Client_CustomerFieldsName);
                }
                return _CustomerFieldsName;
            }
        }

        /// <summary>
        /// 报据字段获取名称
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public static string GetCustomerFieldName(string field)
        {
            // Looks up a field's display name in CustomerFieldsName, which is URL-decoded and then
            // read as '|'-separated "field,name" pairs. With stored text "tel,Phone|mail,Email",
            // field "mail" returns "Email"; an unknown field or an empty setting returns "".
            if (string.IsNullOrEmpty(CustomerFieldsName))
                return string.Empty;
            // Decoding runs before splitting, so percent-encoded separators such as %7C count as
            // '|'. The decode and split are repeated on each call; nothing is cached.
            string[] fns = System.Web.HttpUtility.UrlDecode(CustomerFieldsName).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            if (fns.Length == 0) return string.Empty;
            foreach (var a in fns)
            {
                string[] kv = a.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Entries without a comma are skipped, the comparison is case-sensitive and
                // culture-sensitive, and the first matching entry wins. Parts after the second, as
                // in "tel,Phone,x", are ignored.
                if (kv.Length > 1 && string.Compare(kv[0], field) == 0)
                {
                    return kv[1];
                }
            }
            return string.Empty;
        }
        private static string _CustomerFieldsName = string.Empty;

        /// <summary>
        /// 机器人ID
        /// </summary>
        public static string RobotID
        {
            get
            {
                // The Robot properties use the same cache-then-storage pattern as the operator
                // fields, with the getter written before the setter.
                if (string.IsNullOrEmpty(_RobotID))
                {
                    _RobotID = UserSettings.Get<string>(Consts.Param_Client_RobotID);
                }
                return _RobotID;
            }
            set
            {
                UserSettings.Set<string>(Consts.Param_Client_RobotID, value);
                _RobotID = value;
            }
        }
        private static string _RobotID = string.Empty;
        /// <summary>
        /// 机器人名称
        /// </summary>
        public static string RobotName
        {
            get
            {
                if (string.IsNullOrEmpty(_RobotName))
                {
                    _RobotName = UserSettings.Get<string>(Consts.Param_Client_RobotName);
                }
                return _RobotName;
            }
            set
            {
                UserSettings.Set<string>(Consts.Param_Client_RobotName, value);
                _RobotName = value;
            }
        }
        private static string _RobotName = string.Empty;
        /// <summary>
        /// 机器人个性签名
        /// </summary>
        public static string RobotSignature
        {
            get
            {
                if (string.IsNullOrEmpty(_RobotSignature))
                {
                    _RobotSignature = UserSettings.Get<string>(Consts.Param_Client_RobotSignature);
                }
                return _RobotSignature;
            }
            set
            {
                UserSettings.Set<string>(Consts.Param_Client_RobotSignature, value);
                _RobotSignature = value;
            }
        }
        private static string _RobotSignature = string.Empty;
        /// <summary>
        /// 机器人头像
        /// </summary>
        public static string RobotAvatar
        {
            get
            {
                if (string.IsNullOrEmpty(_RobotAvatar))
                {
                    _RobotAvatar = UserSettings.Get<string>(Consts.Param_Client_RobotAvatar);
                }
                return _RobotAvatar;
            }
            set
            {
                UserSettings.Set<string>(Consts.Param_Client_RobotAvatar, value);
                _RobotAvatar = value;
            }
        }
        private static string _RobotAvatar = string.Empty;

        private static bool _MiYunBind = false;
        /// <summary>
        /// 是否已绑定秘云
        /// </summary>
        public static bool MiYunBind
        {
            get
            {
                // MiYunBind does not serve reads from its cache field: every get reloads from
                // UserSettings, so _MiYunBind only mirrors the last value read or written.
                _MiYunBind = UserSettings.Get<bool>(Consts.Param_Client_MiYunBind);
                return _MiYunBind;
            }
            set
            {
                UserSettings.Set<bool>(Consts.Param_Client_MiYunBind, value);
                _MiYunBind = value;
            }
        }
        private static string _MPHost = string.Empty;
        /// <summary>
        /// 加密服务器host
        /// </summary>
        public static string MPHost
        {
            get
            {
                if (string.IsNullOrEmpty(_MPHost))
                {
                    _MPHost = UserSettings.Get<string>(Consts.Param_Client_MPHost);
                }
                return _MPHost;
            }
            set
            {
                UserSettings.Set<string>(Consts.Param_Client_MPHost, value);
                _MPHost = value;
            }
        }
        private static string _WeChatHost = string.Empty;
        /// <summary>
        /// 微信服务器host
        /// </summary>
        public static string WeChatHost
        {
            get
            {
                if (string.IsNullOrEmpty(_WeChatHost))
                {
                    _WeChatHost = UserSettings.Get<string>(Consts.Param_Client_WeChatHost);
                }

                return _WeChatHost;
            }
            set
            {
                UserSettings.Set<string>(Consts.Param_Client_WeChatHost, value);
                _WeChatHost = value;
            }
        }
        #endregion

        #region -----------推送服务相关参数-----------
        /// <summary>
        /// -1 marks "not loaded" for the four notification flags, which leaves 0 free to mean a
        /// stored "off".
        /// </summary>
        private static int _NewChatRemind = -1;
        /// <summary>
        /// 是否开启新对话提醒
        /// </summary>
        public static int NewChatRemind
        {
            get
            {
                if (_NewChatRemind == -1)
                {
                    // Contains tells a key that was never set apart from one stored as 0, so a
                    // user's explicit 0 is respected.
                    if (UserSettings.Contains(Consts.Param_Client_NewChatRemind))
                    {
                        _NewChatRemind = UserSettings.Get<int>(Consts.Param_Client_NewChatRemind);
                    }
                    else
                    {
                        // When the key was never set the flag is on (1). This default lives only
                        // in the cache; storage gets the key only when the setter runs.
                        _NewChatRemind = 1;
                    }
                }
                return _NewChatRemind;
            }
            set
            {
                UserSettings.Set<int>(Consts.Param_Client_NewChatRemind, value);
                _NewChatRemind = value;
            }
        }
        private static int _NewMsgRemind = -1;
        /// <summary>
        /// 是否开启新消息提醒
        /// </summary>
        public static int NewMsgRemind
        {
            get
            {
                if (_NewMsgRemind == -1)
                {
                    if (UserSettings.Contains(Consts.Param_Client_NewMsgRemind))
                    {
                        _NewMsgRemind = UserSettings.Get<int>(Consts.Param_Client_NewMsgRemind);
                    }
                    else
                    {
                        _NewMsgRemind = 1;
                    }
                }
                return _NewMsgRemind;
            }
            set
            {
                UserSettings.Set<int>(Consts.Param_Client_NewMsgRemind, value);
                _NewMsgRemind = value;
            }
        }
        private static int _ShakeRemind = -1;
        /// <summary>
        /// 是否开启震动提示
        /// </summary>
        public static int ShakeRemind
        {
            get
            {
                if (_ShakeRemind == -1)
                {
                    // Same rule as NewChatRemind: a missing key means on (1), and a stored 0 means
                    // off.
                    if (UserSettings.Contains(Consts.Param_Client_ShakeRemind))
                    {
                        _ShakeRemind = UserSettings.Get<int>(Consts.Param_Client_ShakeRemind);
                    }
                    else
                    {
                        _ShakeRemind = 1;
                    }
                }
                return _ShakeRemind;
            }
            set
            {
                UserSettings.Set<int>(Consts.Param_Client_ShakeRemind, value);
                _ShakeRemind = value;
            }
        }

        private static int _ReceivePush = -1;
        /// <summary>
        /// 是否接收推送通知
        /// </summary>
        public static int ReceivePush
        {
            get
            {
                if (_ReceivePush == -1)
                {
                    if (UserSettings.Contains(Consts.Param_Client_ReceivePush))
                    {
                        _ReceivePush = UserSettings.Get<int>(Consts.Param_Client_ReceivePush);
                    }
                    else
                    {
                        _ReceivePush = 1;
                    }
                }
                return _ReceivePush;
            }
            set
            {
                UserSettings.Set<int>(Consts.Param_Client_ReceivePush, value);
                _ReceivePush = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds the UserSettings key names used by Config, message-name strings, a shared date
    /// converter and the emoticon lookup. Changing a key string makes Config read a different slot,
    /// so values stored under the old key are no longer found.
    /// </summary>
    public class Consts
    {
        /// <summary>
        /// 设备唯一编号
        /// </summary>
        public const string Param_Client_DeviceToken = "devicetoken";
        /// <summary>
        /// 客户唯一编号
        /// </summary>
        public const string Param_Client_ClientID = "clientid";

        /// <summary>
        /// 客服坐席名称
        /// </summary>
        public const string Param_Client_OperatorName = "operatorname";
        /// <summary>
        /// 客服坐席坐席角色
        /// </summary>
        public const string Param_Client_OperatorRole = "operatorrole";
        /// <summary>
        /// 客服帐户ID
        /// </summary>
        public const string Param_Client_AccountID = "clientaccountid";
        /// <summary>
        /// 客服坐席识别号(坐席ID)
        /// </summary>
        public const string Param_Client_OperatorID = "clientoperatorid";
        /// <summary>
        /// 客服部门ID
        /// </summary>
        public const string Param_Client_GroupID = "clientgroupid";
        /// <summary>
        /// 客服角色ID
        /// </summary>
        public const string Param_Client_RoleID = "clientroleid";
        /// <summary>
        /// 权限齿轮之和
        /// </summary>
        public const string Param_Client_Permission = "clientpermission";

        /// <summary>
        /// 登录生成SessionID
        /// </summary>
        public const string Param_Client_SID = "clientsid";
        /// <summary>
        /// 历史记录查看口令
        /// </summary>
        public const string Param_Client_HistoryPWD = "clienthistorypwd";
        /// <summary>
        /// 客服密码
        /// </summary>
        public const string Param_Client_ClientPWD = "clientclientpwd";

        /// <summary>
        /// 帐户权限
        /// </summary>
        public const string Param_Client_AccountPermission = "clientaccountpermission";
        /// <summary>
        /// 登录时间ticks
        /// </summary>
        public const string Param_Client_LoginTicks = "clientloginticks";
        /// <summary>
        /// 操作员头像
        /// </summary>
        public const string Param_Client_Avatar = "clientavatar";
        /// <summary>
        /// 允许查看的客户字段
        /// </summary>
        public const string Param_Client_CustomerVisibleFields = "clientcustomervisiblefields";
        /// <summary>
        /// 客户字段与名称
        /// </summary>
        public const string Param_Client_CustomerFieldsName = "clientcustomerfieldsname";

        /// <summary>
        /// 机器人ID
        /// </summary>
        public const string Param_Client_RobotID = "clientrobotid";
        /// <summary>
        /// 机器人名称
        /// </summary>
        public const string Param_Client_RobotName = "clientrobotname";
        /// <summary>
        /// 机器人个性签名
        /// </summary>
        public const string Param_Client_RobotSignature = "clientrobotsignature";
        /// <summary>
        /// 机器人头像
        /// </summary>
        public const string Param_Client_RobotAvatar = "clientrobotavatar";
        /// <summary>
        /// 加密服务器host
        /// </summary>
        public const string Param_Client_MPHost = "clientmphost";
        /// <summary>
        /// 微信服务器host
        /// </summary>
        public const string Param_Client_WeChatHost = "clientwechathost";
        /// <summary>
        /// 是否已绑定秘云
        /// </summary>
        public const string Param_Client_MiYunBind = "clientmiyunbind";

        /// <summary>
        /// 网站地址
        /// </summary>
        public const string Param_Client_WebURL = "clientweburl";
        /// <summary>
        /// 服务端有效地址
        /// </summary>
        public const string Param_Client_ServerURL = "clientserverurl";
        /// <summary>
        /// 应用升级地址
        /// </summary>
        public const string Param_Client_UpdateURL = "clientupdateurl";
        /// <summary>
        /// 登录密码
        /// </summary>
        public const string Param_Client_Password = "clientpassword";
        /// <summary>
        /// 登录状态
        /// </summary>
        public const string Param_Client_Status = "clientostatus";
        /// <summary>
        /// 运行状态(是否在线接收消息)
        /// </summary>
        public const string Param_Client_RunState = "clientrunstate";

        /// <summary>
        /// 是否开启新会话提醒
        /// </summary>
        public const string Param_Client_NewChatRemind = "newchatremind";
        /// <summary>
        /// 是否开启新消息提醒
        /// </summary> 
        public const string Param_Client_NewMsgRemind = "newmsgremind";
        /// <summary>
        /// 是否开启震动提示
        /// </summary>
        public const string Param_Client_ShakeRemind = "shakeremind";
        /// <summary>
        /// 是否接收推送
        /// </summary>
        public const string Param_Client_ReceivePush = "receivepush";


        /// <summary>
        /// 会话更新消息
        /// </summary>
        public const string Message_Session_Update = "sessionupdate";
        /// <summary>
        /// 对话消息  
        /// </summary>
        public const string Message_Chat_Update = "chatupdate";
        /// <summary>
        /// 会话转移
        /// </summary>
        public const string Message_Session_Transfer = "sessiontransfer";
        /// <summary>
        /// 会话被移除处理列表
        /// </summary>
        public const string Message_Session_Remove = "sessionremove";
        /// <summary>
        /// 消息服务错误
        /// </summary>
        public const string Message_Synch_Error = "syncherror";
        /// <summary>
        /// 客户个人信息更新
        /// </summary>
        public const string Message_Personal_Update = "personalupdate";

        /// <summary>
        /// 快捷回复
        /// </summary>
        public const string Message_FastReply_Send = "fastreplysend";
        /// <summary>
        /// 刷新聊天列表
        /// </summary>
        public const string Message_ChatList_Reload = "chatlistreload";
        /// <summary>
        /// 默认时间字符串格式转换器[yyyy-MM-dd HH:mm:ss]
        /// </summary>
        public static IsoDateTimeConverter DateTimeConverter = new IsoDateTimeConverter
        {
            DateTimeFormat = "yyyy'-'MM'-'dd' 'HH':'mm':'ss"
        };
        /// <summary>
        /// QQ表情映射表文本字符
        /// </summary>
        private const string QQFaceJson = "{'微笑':'0','撇嘴':'1','色':'2','发呆':'3','得意':'4','流泪':'5','害羞':'6','闭嘴':'7','睡':'8',"
        + "'大哭':'9','尴尬':'10','发怒':'11','调皮':'12','呲牙':'13','惊讶':'14','难过':'15','酷':'16','冷汗':'17','抓狂':'18','吐':'19',"
        + "'偷笑':'20','可爱':'21','愉快':'21','白眼':'22','傲慢':'23','饥饿':'24','困':'25','惊恐':'26','流汗':'27','憨笑':'28',"
        + "'悠闲':'29','大兵':'29','奋斗':'30','咒骂':'31','疑问':'32','嘘':'33','晕':'34','疯了':'35','折磨':'35','衰':'36',"
        + "'骷髅':'37','敲打':'38','再见':'39','擦汗':'40','抠鼻':'41','鼓掌':'42','糗大了':'43','坏笑':'44','左哼哼':'45','右哼哼':'46',"
        + "'哈欠':'47','鄙视':'48','委屈':'49','快哭了':'50','阴险':'51','亲亲':'52','吓':'53','可怜':'54','菜刀':'55','西瓜':'56',"
        + "'啤酒':'57','篮球':'58','乒乓':'59','咖啡':'60','饭':'61','猪头':'62','玫瑰':'63','凋谢':'64','嘴唇':'65','示爱':'65',"
        + "'爱心':'66','心碎':'67','蛋糕':'68','闪电':'69','炸弹':'70','刀':'71','足球':'72','瓢虫':'73','便便':'74','月亮':'75',"
        + "'太阳':'76','礼物':'77','拥抱':'78','强':'79','弱':'80','握手':'81','胜利':'82','抱拳':'83','勾引':'84','拳头':'85',"
        + "'差劲':'86','爱你':'87','NO':'88','OK':'89','爱情':'90','飞吻':'91','跳跳':'92','发抖':'93','怄火':'94','转圈':'95',"
        + "'磕头':'96','回头':'97','跳绳':'98','投降':'99','激动':'100','乱舞':'101','献吻':'102','左太极':'103','右太极':'104'}";
        /// <summary>
        /// QQ表情映射表
        /// </summary>
        private static Dictionary<string, string> QQFaceMap = null;
        /// <summary>
        /// 加载表情字典表
        /// </summary>
        private static void LoadFaceMap()
        {
            // Builds QQFaceMap once from QQFaceJson. Each JSON name X becomes the key "[X]", the
            // form found in message text, with its number as the value. Several names share a
            // number, so a lookup by number can match more than one key.
            try
            {
                // The null check makes later calls no-ops. Because the map is assigned before
                // parsing, a parse failure leaves an empty map that is not rebuilt.
                if (QQFaceMap == null)
                {
                    QQFaceMap = new Dictionary<string, string>();
                    // The text uses single-quoted strings, which Json.NET accepts. "as JObject"
                    // yields null if the top level is not an object, which leaves the map empty.
                    JObject json = JsonConvert.DeserializeObject(QQFaceJson) as JObject;
                    if (json != null)
                    {
                        IEnumerable<JProperty> jps = json.Properties();
                        foreach (JProperty jp in jps)
                        {
                            // Guards Add against a repeated key, which Dictionary.Add would
                            // otherwise reject with an exception.
                            if (!QQFaceMap.ContainsKey("[" + jp.Name + "]"))
                            {
                                QQFaceMap.Add("[" + jp.Name + "]", jp.Value.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logging only; QQFaceMap keeps whatever entries were added before the failure.
                LogHelper.Log("Consts-LoadFaceMap:" + ex.ToString());
            }
        }

        /// <summary>
        /// Replaces each known "[name]" in txt with an img tag pointing at that face's numbered PNG
        /// under WebURL. Null or empty input is returned as is.
        /// </summary>
        public static string FaceToURL(string txt)
        {
            if (string.IsNullOrEmpty(txt))
                return txt;
            try
            {
                LoadFaceMap();
                // The lazy "+?" makes each match stop at the first ']', so "[a][b]" gives two
                // matches rather than one match spanning both.
                System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(txt, @"(\[.+?\])", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                string face = string.Empty;
                string imgsrc = string.Empty;
                // Matches come from the original text while replacements go into txt. Replace
                // swaps every occurrence at once, so a repeated face is replaced on its first
                // match and later matches of it find nothing left to change.
                for (; match.Success; match = match.NextMatch())
                {
                    face = match.Groups[1].Value;
                    // Bracketed text with an unknown name is left untouched.
                    if (QQFaceMap.ContainsKey(face))
                    {
                        // If "[X]" maps to "5", the tag's src is WebURL followed by
                        // "Web/faces/qq/5.png", and ctag="face" marks the image as an emoticon.
                        imgsrc = "<img ctag=\"face\" src=\"" + Config.WebURL + "Web/faces/qq/" + QQFaceMap[face] + ".png\">";
                        txt = txt.Replace(face, imgsrc);
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the text is returned with whatever replacements were already
                // made.
                LogHelper.Log("Consts-FaceFormat:" + ex.ToString());
            }
            return txt;
        }

        /// <summary>
        /// Reverse lookup from a face number string to its "[name]" key, done by a linear scan of
        /// the map. It returns "" when no value matches.
        /// </summary>
        public static string GetFaceTxt(string num)
        {
            string retval = string.Empty;
            try
            {
                // Building the map here lets the reverse lookup work even if FaceToURL was never
                // called.
                LoadFaceMap();
                // Where several names share a number, the key returned is whichever one the
                // dictionary enumerates first.
                foreach (var kvp in QQFaceMap)
                {
                    if (string.Compare(num, kvp.Value) == 0)
                    {
                        return kvp.Key;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("Consts-FaceFormat:" + ex.ToString());
            }
            return retval;
        }

    }

    /// <summary>
    /// Caches the quick-reply types and items for the current account in static lists filled by
    /// LoadFastReply.
    /// </summary>
    public class FastReplyCacheManger
    {
        private static ReaderWriterLockSlim _LockSlim = new ReaderWriterLockSlim();
        /// <summary>
        /// Public and shared: LoadFastReply clears and refills these same list objects, so callers
        /// holding a reference see the new contents.
        /// </summary>
        public static List<ReplyTypeItem> ReplyTypeList = new List<ReplyTypeItem>();
        public static List<ReplyItem> ReplyItemList = new List<ReplyItem>();
        /// <summary>
        /// Once true it stays true; nothing in this class sets it back to false, so later calls
        /// never fetch again.
        /// </summary>
        public static bool LoadSuccess = false;
        /// <summary>
        /// Requests the reply data for Config.AccountID from ServerURL and fills both lists. After
        /// a successful load, further calls return without making a request.
        /// </summary>
        public static void LoadFastReply()
        {
            try
            {
                if (LoadSuccess) return;
                // "_t" carries the current tick count, so each request URL is different.
                string serverUrl = Config.ServerURL + "API/Client/reply.ashx?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
                string outdata = RequestCommon.HttpGetData(serverUrl, "loadselfreply");
                // Checked again after the blocking request, so if another call finished loading
                // while this one waited, its lists are not cleared and refilled.
                if (LoadSuccess) return;
                JObject json = null;
                // The whole response text is compared with "connect err". Anything else is parsed
                // as JSON, and a body that is not a JSON object ends in the catch below with
                // LoadSuccess still false.
                if (string.Compare("connect err", outdata) != 0)
                {
                    json = JsonConvert.DeserializeObject(outdata) as JObject;
                    // Loading counts as done only when CheckData.Check_Bool of "IsError" is false;
                    // an error response leaves LoadSuccess false, so the next call tries again.
                    if (!CheckData.Check_Bool(json["IsError"]))
                    {
                        ReplyContent rct = JsonConvert.DeserializeObject<ReplyContent>(json["Data"].ToString());
                        if (rct != null)
                        {
                            // Both lists are cleared only after "Data" deserializes to a non-null
                            // object; a null result keeps the previous contents.
                            ReplyTypeList.Clear();
                            ReplyItemList.Clear();
                            if (rct.ReplyTypeList != null)
                            {
                                ReplyTypeList.AddRange(rct.ReplyTypeList);
                            }
                            if (rct.ReplyItemList != null)
                            {
                                ReplyItemList.AddRange(rct.ReplyItemList);
                            }
                        }
                        // Set once "Data" is parsed and the lists are filled. If parsing throws,
                        // LoadSuccess stays false, so the next call tries again.
                        LoadSuccess = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed; callers can tell only that LoadSuccess stayed false.
                LogHelper.Log("FastReplyCacheManger-LoadFastReply:" + ex.ToString());
            }
        }

    }
}
