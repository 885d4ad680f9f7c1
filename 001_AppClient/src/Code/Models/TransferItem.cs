using System;

namespace AppClient.Code.Models
{
    /// <summary>
    /// Data for a transferred session, shown to the receiving operator.
    /// </summary>
    public class TransferItem
    {
        /// <summary>
        /// 会话编号
        /// </summary>
        public long sessionid { get; set; }
        /// <summary>
        /// 访客编号
        /// </summary>
        public string visitorid { get; set; }
        /// <summary>
        /// 访客名称
        /// </summary>
        public string visitorname { get; set; }
        /// <summary>
        /// 转接时间
        /// </summary>
        public DateTime lasttransfertime { get; set; }
        /// <summary>
        /// 转接客服编号
        /// </summary>
        public long lasttransferoperatorid { get; set; }
        /// <summary>
        /// 客服名称
        /// </summary>
        public string operatorname { get; set; }
        /// <summary>
        /// 转接备注
        /// </summary>
        public string transferremark { get; set; }
        /// <summary>
        ///访客头像
        /// </summary>
        public string visitoravatar { get; set; }
    }
}
