/*
 * Plain data classes for work orders. WorkOrderItem is the order record, WorkOrderSourceItem
 * describes the visitor and session it came from, and WorkOrderMessageItem is one message carrying
 * an orderid. WorkOrderDetail groups an id with its source and message list, and
 * WorkOrderUpdateMsg pairs an updated order with a message. WorkOrderCount holds per-category
 * counters. Only WorkOrderItem and WorkOrderSourceItem stamp ticks at construction; the other
 * classes leave every value at its default until it is assigned.
 */
using System;
using System.Collections.Generic;

namespace AppClient.Code.Models
{
    /// <summary>
    /// A new instance gets createtime set to the current local time and ticks set from that same
    /// value.
    /// </summary>
    public class WorkOrderItem
    {
        public DateTime createtime { get; set; }
        public long id { get; set; }

        public int state { get; set; }

        /// <summary>
        /// 工单类型 0 未处理 1咨询 2投诉 3业务办理
        /// </summary>
        public int typeid { get; set; }

        /// <summary>
        /// 工单创建客服
        /// </summary>
        public int creator { get; set; }

        /// <summary>
        /// 工单分配给客服
        /// </summary>
        public int allotoperatorid { get; set; }

        /// <summary>
        /// 工单分配给客服部门 group 1,4,5
        /// </summary>
        public int groupid { get; set; }

        /// <summary>
        /// 工单抄送
        /// </summary>
        public string cc { get; set; }

        /// <summary>
        /// 工单来源  0 修改为   0 web 1 找回密码  11系统提示问题
        /// </summary>
        public int channel { get; set; }

        /// <summary>
        /// 工单处理截止时间 写入为当前时间+1年
        /// </summary>
        public DateTime deadline { get; set; }

        /// <summary>
        /// 工单处理时间 写入为当前时间
        /// </summary>
        public DateTime handletime { get; set; }

        public int handler { get; set; }

        public string replys { get; set; }

        /// <summary>
        /// 工单等级 0 弃用 0 低 1中 2高 3紧急
        /// </summary>
        public int level { get; set; }

        /// <summary>
        /// 工单内容
        /// </summary>
        public string content { get; set; }

        /// <summary>
        /// 工单类型 0 字符串 
        /// </summary>
        public int contenttype { get; set; }

        public int isdel { get; set; }

        public long ticks { get; set; }

        public string visitorid { get; set; }
        public long sessionid { get; set; }

        public WorkOrderItem()
        {
            createtime = DateTime.Now;
            // Taking ticks from createtime, rather than reading the clock a second time, makes the
            // two match exactly. Reassigning createtime later does not update ticks.
            ticks = createtime.Ticks;
        }
    }

    /// <summary>
    /// Only ticks is set at construction; the DateTime properties stay at DateTime.MinValue until
    /// assigned.
    /// </summary>
    public class WorkOrderSourceItem
    {
        public long id { get; set; }

        public long ticks { get; set; }

        public string visitorname { get; set; }

        public string visitorid { get; set; }

        public long sessionid { get; set; }

        public string ip { get; set; }

        public string iplocation { get; set; }

        public string pagerefer { get; set; }

        public string pagetitle { get; set; }

        public string pageurl { get; set; }

        public DateTime sessionstarttime { get; set; }

        public DateTime firstvisittime { get; set; }

        public DateTime lastvisittime { get; set; }

        public int lastoperatorid { get; set; }

        public int visittimes { get; set; }

        public int visitpages { get; set; }

        /// <summary>
        /// A public field rather than a property, starting at 0.
        /// </summary>
        public int currentvisitpages = 0;

        public string sitename { get; set; }

        public string timezone { get; set; }

        public string useragent { get; set; }

        public string os { get; set; }

        public string browser { get; set; }

        public string screenbitdepth { get; set; }

        public string resolution { get; set; }

        public string lng { get; set; }

        public string appid { get; set; }

        public string openid { get; set; }

        public int apptype { get; set; }

        public string appname { get; set; }

        public int sex { get; set; }

        public string country { get; set; }

        public string province { get; set; }

        public string city { get; set; }

        public string avatar { get; set; }

        public string nickname { get; set; }

        public WorkOrderSourceItem()
        {
            ticks = DateTime.Now.Ticks;
        }
    }

    /// <summary>
    /// Has no constructor, so createtime is DateTime.MinValue and ticks is 0 unless the caller sets
    /// them, unlike the two classes above.
    /// </summary>
    public class WorkOrderMessageItem
    {
        public DateTime createtime { get; set; }

        public long id { get; set; }

        public long orderid { get; set; }

        public string sender { get; set; }

        public string receiver { get; set; }

        public int msgtype { get; set; }

        public int replytype { get; set; }

        public int contenttype { get; set; }

        public string content { get; set; }

        public string other { get; set; }

        public long ticks { get; set; }
    }

    public class WorkOrderDetail
    {
        public long id = 0;
        /// <summary>
        /// Source starts null, so check it before reading its properties.
        /// </summary>
        public WorkOrderSourceItem Source = null;
        /// <summary>
        /// MsgList starts as an empty list rather than null, so messages can be added without a
        /// null check.
        /// </summary>
        public List<WorkOrderMessageItem> MsgList = new List<WorkOrderMessageItem>();
    }

    public class WorkOrderUpdateMsg
    {
        /// <summary>
        /// Both members start null; either may still be unset when the object is read.
        /// </summary>
        public WorkOrderItem update = null;
        public WorkOrderMessageItem msg = null;
    }

    /// <summary>
    /// Every counter starts at 0 until assigned.
    /// </summary>
    public class WorkOrderCount
    {
        public int waitme { get; set; }

        public int ccme { get; set; }

        public int waitallot { get; set; }

        public int waitreply { get; set; }

        public int processing { get; set; }
    }
}
