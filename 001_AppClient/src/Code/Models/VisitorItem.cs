/*
 * Holds one visitor conversation's data for data binding. Only some setters raise PropertyChanged,
 * so only those properties refresh bound views when changed later; the others are effectively set
 * once. Setting Unread also recomputes HasUnread, which raises its own notification. Avatar and
 * OAvatar start with default image names until assigned.
 */
using System.ComponentModel;

namespace AppClient.Code.Models
{
    public class VisitorItem : INotifyPropertyChanged
    {
        #region 属性
        private long sessionid;
        /// <summary>
        /// 对话ID
        /// </summary>
        public long Sessionid
        {
            get { return sessionid; }
            // No notification is raised here, so a changed session id will not reach views already
            // bound to it.
            set { sessionid = value; }
        }

        private int accessway;
        /// <summary>
        /// 接入方式，0：web，1：微信，2：QQ
        /// </summary>
        public int Accessway
        {
            get { return accessway; }
            set { accessway = value; }
        }

        private string visitorid;
        /// <summary>
        /// 客户ID
        /// </summary>
        public string VisitorID
        {
            get { return visitorid; }
            set { visitorid = value; }
        }

        private string lastmsg;
        /// <summary>
        /// 最后一条消息
        /// </summary>
        public string LastMsg
        {
            get { return lastmsg; }
            // Raises the change notification so a conversation list showing the latest message
            // updates in place.
            set { lastmsg = value;OnPropertyChanged("LastMsg"); }
        }

        private int unread;
        /// <summary>
        /// 未读取消息数
        /// </summary>
        public int Unread
        {
            get { return unread; }
            // Notifies for Unread first, then derives HasUnread as value > 0: Unread = 3 gives
            // true, while 0 or a negative count gives false. A handler reacting to "Unread" still
            // sees the old HasUnread, because it is updated afterwards.
            set { unread = value;OnPropertyChanged("Unread");HasUnread = value > 0; }
        }

        private bool hasunread;
        /// <summary>
        /// 是否有未读
        /// </summary>
        public bool HasUnread
        {
            get { return hasunread; }
            // Can also be set directly, out of step with Unread; the next assignment to Unread
            // overwrites it.
            set { hasunread = value;OnPropertyChanged("HasUnread"); }
        }

        private string lasttime;
        /// <summary>
        /// 最后联系时间
        /// </summary>
        public string LastTime
        {
            get { return lasttime; }
            set { lasttime = value;OnPropertyChanged("LastTime"); }
        }

        private string visitorname;
        /// <summary>
        /// 客户昵称
        /// </summary>
        public string VisitorName
        {
            get { return visitorname; }
            set { visitorname = value;OnPropertyChanged("VisitorName"); }
        }

        private string operatorname;
        /// <summary>
        /// 对话客服名称
        /// </summary>
        public string OperatorName
        {
            get { return operatorname; }
            set { operatorname = value;OnPropertyChanged("OperatorName"); }
        }

        private string iplocation;
        /// <summary>
        /// 客户IP登录地址
        /// </summary>
        public string IPLocation
        {
            get { return iplocation; }
            // From here down to Status the setters raise no notification, so these values should
            // be filled in before binding.
            set { iplocation = value; }
        }

        private string pagerefer;
        public string PageRefer
        {
            get { return pagerefer; }
            set { pagerefer = value; }
        }

        private string useragent;
        public string UserAgent
        {
            get { return useragent; }
            set { useragent = value; }
        }

        private int visittimes;
        /// <summary>
        /// 访问次数
        /// </summary>
        public int Visittimes
        {
            get { return visittimes; }
            set { visittimes = value; }
        }

        private int status;
        /// <summary>
        /// 状态，1：活动，2：不活动，3：删除
        /// </summary>
        public int Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// Used as the visitor image until a real avatar is assigned; OAvatar below does the same
        /// for the operator side.
        /// </summary>
        private string avatar = "pc.png";
        public string Avatar
        {
            get { return avatar; }
            set { avatar = value; OnPropertyChanged("Avatar"); }
        }

        private string oavatar = "staff.png";
        public string OAvatar
        {
            get { return oavatar; }
            set { oavatar = value; OnPropertyChanged("OAvatar"); }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public, so outside code can raise a notification for any property name, including ones
        /// whose setters do not notify.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            // With no subscribers the event is null, so the method returns without raising
            // anything.
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

    }
}
