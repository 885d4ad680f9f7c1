using System;
using AppClient.Code.Common;

namespace AppClient.Code.Models
{
    public class MessageItem
    {
        /// <summary>
        /// Each new message gets a local time and ticks, plus an id made from a GUID-based string
        /// with a trailing "c". clientmsgid starts equal to msgid so it survives if msgid is later
        /// replaced.
        /// </summary>
        public MessageItem()
        {
            createtime = DateTime.Now;
            ticks = DateTime.Now.Ticks;
            msgid = StringHelper.GetGuidLongString() + "c";
            clientmsgid = msgid;
        }
        //1.createtime 消息时间
        public DateTime createtime { get; set; }
        //2.msgid message requestID
        public string msgid { get; set; }
        //3.clientmsgid message客户端消息编号
        public string clientmsgid { get; set; }
        //4.content message content
        public string content { get; set; }
        //5.msgtype message type 消息类型： 1 访客发送，2 客服发送，3 系统信息，4 转接信息，5 邀请信息..
        public int msgtype { get; set; }
        //6.contenttype message content type 消息内容类型
        public int contenttype { get; set; }
        //7.ticks message ticks
        public long ticks { get; set; }
        //8.sessionid session id 会话编号
        public long sessionid { get; set; }
        //9.other message other info
        public string other { get; set; }
        //10.appdata message app data  消息应用数据
        public string appdata { get; set; }
        //11.sender message sender id
        public string sender { get; set; }
        //12.sendername message sender name 消息发送人
        public string sendername { get; set; }
        /// <summary>
        /// Nickname
        /// </summary>
        public string nickname { get; set; }
        //13.receiver message receiver id
        public string receiver { get; set; }
        //14.receivename message receiver name 消息接收人
        public string receivername { get; set; }
        //15.temp message temporary 是否临时消息
        public int temp { get; set; }
        //16.state message state 消息状态
        public int state { get; set; }
        public string avatar { get; set; }
        //17.read message read state
        public int read { get; set; }
    }
}
