/*
 * Models canned replies and their categories. ReplyContent holds both lists, created empty. A
 * ReplyItem links to a ReplyTypeItem through typeid, and categories nest through pid. ReplyItem
 * derives two display values from contenttype, a preview text and an icon file name, so both must
 * change together when a content type is added.
 */
using AppClient.Code.Common;
using System.Collections.Generic;

namespace AppClient.Code.Models
{
    public class ReplyContent
    {
        public List<ReplyTypeItem> ReplyTypeList = new List<ReplyTypeItem>();
        public List<ReplyItem> ReplyItemList = new List<ReplyItem>();
    }


    public class ReplyTypeItem
    {
        /// <summary>
        /// 『id』常用语编号
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// 『name』常用语分类名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 『remark』常用语分类描述
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 『pid』常用语分类父类编号
        /// </summary>
        public long pid { get; set; }
        /// <summary>
        /// 『seq』常用语分类排序
        /// </summary>
        public int seq { get; set; }
        /// <summary>
        /// 『ownerid』常用语分类拥有者ID
        /// </summary>
        public long ownerid { get; set; }
        /// <summary>
        /// Carries a second id next to id.
        /// </summary>
        public long newid { get; set; }
        /// <summary>
        /// 『ticks』常用语分类时间戳
        /// </summary>
        public long ticks { get; set; }
        /// <summary>
        /// 『isdel』常用语分类删除状态
        /// </summary>
        public int isdel { get; set; }
    }

    /// <summary>
    /// Holds one reply; its only logic is the two read-only properties derived from contenttype.
    /// </summary>
    public class ReplyItem
    {
        public long id { get; set; }
        public long typeid { get; set; }
        public string title { get; set; }
        public string content { get; set; }
        public string shortcut { get; set; }
        public long ownerid { get; set; }
        public int seq { get; set; }
        public string keywords { get; set; }
        /// <summary>
        /// contenttype drives both contenttxt and contenticon; contentlink, coverimage and summary
        /// are read by neither.
        /// </summary>
        public int contenttype { get; set; }
        public string contenttitle { get; set; }
        public string contentlink { get; set; }
        public string coverimage { get; set; }
        public string summary { get; set; }
        public long ticks { get; set; }
        public int isdel { get; set; }
        /// <summary>
        /// Types 1 to 4 return fixed bracketed labels without reading content. Type 0 and any
        /// unlisted value, for example 7, strip HTML from content through CheckData.HtmlToText1.
        /// </summary>
        public string contenttxt
        {
            get
            {
                if (contenttype == 0)
                {
                    return CheckData.HtmlToText1(content);
                }
                else if (contenttype == 1)
                {
                    return "[图片]";
                }
                else if (contenttype == 2)
                {
                    return "[文件]";
                }
                else if (contenttype == 3)
                {
                    return "[图文链接]";
                }
                else if (contenttype == 4)
                {
                    return "[语音文件]";
                }
                else
                    return CheckData.HtmlToText1(content);
            }
        }

        /// <summary>
        /// Types 1, 3 and 4 get their own icons, while 0, 2 and any unlisted value share
        /// icon_text.png. So contenttype 2 gets its own label in contenttxt but the text icon here.
        /// </summary>
        public string contenticon
        {
            get {
                if (contenttype == 0)
                {
                    return "icon_text.png";
                }
                else if (contenttype == 1)
                {
                    return "icon_pic.png";
                }
                else if (contenttype == 2)
                {
                    return "icon_text.png";
                }
                else if (contenttype == 3)
                {
                    return "icon_link.png";
                }
                else if (contenttype == 4)
                {
                    return "icon_voice.png";
                }
                else
                    return "icon_text.png";

            }
        }
    }
}
