/*
 * Holds one chat session's visitor, operator, page and app state as settable properties, and turns
 * that state into display names and avatar image names. GetVisitorName and GetVisitorAvatar branch
 * on accessway. GetOperatorAvatar and GetOperatorName look up currentoperatorid in
 * OperatorCacheManager and read the cached DummyOperatorItem; GetVisitorAvatar does the same
 * lookup on initiator when accessway is 2. The methods only read fields and Config values and
 * change no state, so they can be called in any order once the properties are filled.
 */
using AppClient.Code.Common;
using System;

namespace AppClient.Code.Models
{
    public class DummySessionItem
    {
        public long sessionid { get; set; }
        public int accessway { get; set; }
        public long sessionticks { get; set; }
        public DateTime sessionstarttime { get; set; }
        public string visitorid { get; set; }
        public long ticks { get; set; }
        public int status { get; set; }
        public DateTime lastaccesstime { get; set; }
        public string visitorname { get; set; }
        public DateTime firstvisittime { get; set; }
        public DateTime lastvisittime { get; set; }
        public int visitpages { get; set; }
        public int visittimes { get; set; }
        /// <summary>
        /// currentvisitpages is a public field rather than a property and starts at zero, so code
        /// that handles only properties will not see it.
        /// </summary>
        public int currentvisitpages = 0;

        public long lastoperatorid { get; set; }
        public string lastoperator { get; set; }
        public string customid { get; set; }
        public long levelid { get; set; }
        public string evaluate { get; set; }
        public string evaluateremark { get; set; }
        public string tags { get; set; }

        public DateTime chatbegin { get; set; }
        public DateTime waitbegin { get; set; }

        public DateTime lastreceivemsgtime { get; set; }
        public DateTime lastsendmsgtime { get; set; }
        public DateTime lasttracktime { get; set; }
        public DateTime lastrequesttime { get; set; }
        public DateTime lasttransfertime { get; set; }
        public long lasttransferoperatorid { get; set; }
        public int invitetimes { get; set; }
        public DateTime lastinvitetime { get; set; }
        public int refusetimes { get; set; }
        public DateTime lastrefusetime { get; set; }

        public DateTime chatstarttime { get; set; }
        public string currentoperator { get; set; }
        public long currentoperatorid { get; set; }
        public long initiator { get; set; }
        public long receiver { get; set; }
        public string chatoperators { get; set; }
        public string chatoperatorids { get; set; }
        public string inviteoperatorids { get; set; }
        public string inviteoperators { get; set; }


        public int chatbegintype { get; set; }
        public int chatendtype { get; set; }

        public int robotchat { get; set; }
        public int robotchated { get; set; }
        public string memberinfo { get; set; }
        public string membername { get; set; }

        public string memberid { get; set; }

        public int vcount { get; set; }
        public int ocount { get; set; }

        public string ip { get; set; }
        public string iplocation { get; set; }
        public string ipexplain { get; set; }
        public string pageurl { get; set; }
        public string pagetitle { get; set; }
        public string sitename { get; set; }
        public string pagerefer { get; set; }
        public string searchkey { get; set; }
        public string chatpage { get; set; }
        public string chatpagetitle { get; set; }
        public string timezone { get; set; }
        public string useragent { get; set; }
        public string os { get; set; }
        public string browser { get; set; }
        public string screenbitdepth { get; set; }
        public string resolution { get; set; }
        public string lng { get; set; }
        public string other { get; set; }
        public string geographic { get; set; }


        public long lastgroupid { get; set; }
        public string avatar { get; set; }
        //1.nickname nick name 昵称
        public string nickname { get; set; }
        //2.appid app id 应用ID
        public string appid { get; set; }
        //3.openid 微信openID
        public string openid { get; set; }
        //4.apptype app type 应用类型 0WOS, 1GOOGLE...
        public int apptype { get; set; }
        //5.appkind  应用类别 微信号 微信公众 微博 QQ-1
        public int appkind { get; set; }
        //6.appname app name 应用名称
        public string appname { get; set; }
        //7.appavatar app avatar 账户头像
        public string appavatar { get; set; }
        //8.sex sex 性别
        public int sex { get; set; }
        //9.country 国家
        public string country { get; set; }
        //10.province 省份
        public string province { get; set; }
        //11.city 城市
        public string city { get; set; }
        public int block { get; set; }
        public DateTime lastmsgtime { get; set; }
        public string lastmsg { get; set; }
        public DateTime lasttime { get; set; }
        public int num { get; set; }


        public DateTime lastcloudtasktime { get; set; }


        /// <summary>
        /// Prefixes visitorname with iplocation and a space only when accessway is 0 or 1 and
        /// iplocation is non-empty; for example, iplocation "A" and visitorname "B" give "A B". In
        /// every other case visitorname is returned unchanged and may be null. A null visitorname
        /// with a location gives "A ".
        /// </summary>
        public string GetVisitorName()
        {
            string name = string.Empty;
            if ((accessway == 0 || accessway == 1) && !string.IsNullOrEmpty(iplocation))
            {
                name = iplocation + " " + visitorname;
            }
            else
            {
                name = visitorname;
            }
            return name;
        }

        /// <summary>
        /// Starts from pc.png, which is also the result for any accessway outside 0–4 and 6, for
        /// example 5.
        /// </summary>
        public string GetVisitorAvatar()
        {
            string defaultAvatar = "pc.png";
            string operatorAvatar = string.Empty;
            if(accessway == 0 || accessway == 1)
            {
                // For accessway 0 or 1, CheckData.IsMobile on useragent chooses phone.png over
                // pc.png.
                if (CheckData.IsMobile(useragent))
                {
                    defaultAvatar = "phone.png";
                }
                else
                {
                    defaultAvatar = "pc.png";
                }
            }
            else if (accessway == 2)
            {
                defaultAvatar = "staff.png";
                operatorAvatar = string.Empty;

                // For accessway 2 the avatar belongs to initiator. It is Config.Avatar when
                // initiator equals Config.OperatorID, otherwise the cached entry's avatar; a
                // missing cache entry leaves staff.png.
                if (initiator == Config.OperatorID)
                    operatorAvatar = Config.Avatar;
                else
                {
                    var cache = OperatorCacheManager.GetCacheModel<DummyOperatorItem>(initiator);
                    if (cache != null)
                    {
                        operatorAvatar = cache.avatar;
                    }
                }

                // Only this operator avatar gets the Config.AvatarURL prefix; the accessway 3, 4
                // and 6 branches return the stored avatar as it is.
                if (!string.IsNullOrEmpty(operatorAvatar))
                {
                    defaultAvatar = $"{Config.AvatarURL}{operatorAvatar}";
                }
            }

            else if (accessway == 3)
            {
                // accessway 3, 4 and 6 prefer the session's own avatar and fall back to a fixed
                // file name only when it is null or empty.
                defaultAvatar = avatar;
                if (string.IsNullOrEmpty(defaultAvatar))
                    defaultAvatar = "wechat.png";
            }
            else if(accessway == 4)
            {
                defaultAvatar = avatar;
                if(string.IsNullOrEmpty(defaultAvatar))
                    defaultAvatar = "applet.png";
            }
            else if (accessway == 6)
            {
                defaultAvatar = avatar;
                if (string.IsNullOrEmpty(defaultAvatar))
                    defaultAvatar = "wxImg.png";
            }
            return defaultAvatar;
        }

        /// <summary>
        /// Returns staff.png unless currentoperatorid is positive and the cache holds a non-empty
        /// avatar, which is then prefixed with Config.AvatarURL. A zero or negative id skips the
        /// lookup.
        /// </summary>
        public string GetOperatorAvatar()
        {
            string defaultAvatar = "staff.png";
            if (currentoperatorid > 0)
            {
                var cache = OperatorCacheManager.GetCacheModel<DummyOperatorItem>(currentoperatorid);
                if (cache != null && !string.IsNullOrEmpty(cache.avatar))
                {
                    defaultAvatar = $"{Config.AvatarURL}{cache.avatar}";
                }
            }
            return defaultAvatar;
        }

        /// <summary>
        /// Returns an empty string when currentoperatorid is not positive or the operator is not
        /// cached. A cached entry's operatorname is returned as it is, even if null.
        /// </summary>
        public string GetOperatorName()
        {
            string name = string.Empty;
            if (currentoperatorid > 0)
            {
                var cache = OperatorCacheManager.GetCacheModel<DummyOperatorItem>(currentoperatorid);
                if (cache != null)
                {
                    name = cache.operatorname;
                }
       
            }
            return name;
        }
    }
}
