using System;

namespace AppClient.Code.Models
{
    /// <summary>
    /// Scheduled bulk-message task. state is the run switch (1 started, 0 paused), separate from
    /// status.
    /// </summary>
    public class DummyCloudTaskItem
    {
        /// <summary>
        /// 任务编号
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 任务类型
        /// </summary>
        public int kind { get; set; }
        /// <summary>
        /// 网站编号
        /// </summary>
        public long accountid { get; set; }
        /// <summary>
        /// 应用ID
        /// </summary>
        public string appid { get; set; }
        /// <summary>
        /// 1-公众平台 2-服务号
        /// </summary>
        public int apptype { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime createtime { get; set; }
        public int status { get; set; }
        public string weekdays { get; set; }
        public string daytime { get; set; }
        public string runtime { get; set; }
        public string lastrundate { get; set; }
        /// <summary>
        /// 任务状态 1-启动 0-暂停 
        /// </summary>
        public int state { get; set; }
        /// <summary>
        /// 任务名称
        /// </summary>
        public string taskname { get; set; }
        /// <summary>
        /// 客服编号
        /// </summary>
        public int operatorid { get; set; }
        public string openid { get; set; }
        /// <summary>
        /// 消息类型 1-文本消息 2-图片 3-图文消息 4-语音
        /// </summary>
        public int msgtype { get; set; }
        /// <summary>
        /// 消息内容
        /// </summary>
        public string content { get; set; }
        /// <summary>
        /// 应用名称
        /// </summary>
        public string appname { get; set; }
        /// <summary>
        /// 第三方账户编号
        /// </summary>
        public string other { get; set; }
        /// <summary>
        /// 已发送数量
        /// </summary>
        public int sendcount { get; set; }
        /// <summary>
        /// 发送成功数量
        /// </summary>
        public int send_true_count { get; set; }
        /// <summary>
        /// 发送失败数量
        /// </summary>
        public int send_false_count { get; set; }
        public string openname { get; set; }
        public string operatorname { get; set; }
        /// <summary>
        /// 图片文件编号
        /// </summary>
        public string mediaid { get; set; }
        /// <summary>
        /// Stored next to mediaid; both are kept as separate fields.
        /// </summary>
        public string meida_id { get; set; }
    }
}
