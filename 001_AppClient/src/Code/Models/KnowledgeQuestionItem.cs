/*
 * Defines knowledge types, questions and answers. A KnowledgeQuestionItem points to a
 * KnowledgeTypeItem through typeid and holds its QuestionAnswerItem list, and types nest through
 * pid. Only KnowledgeTypeItem has a constructor, and that constructor stamps ticks.
 */
using System;
using System.Collections.Generic;

namespace AppClient.Code.Models
{
    public class KnowledgeTypeItem
    {
        public KnowledgeTypeItem()
        {
            // ticks gets DateTime.Now.Ticks, which counts local time in 100-nanosecond units,
            // while createtime stays DateTime.MinValue until set.
            ticks = DateTime.Now.Ticks;
        }
        public long id { get; set; }
        public string name { get; set; }
        public long pid { get; set; }
        public int seq { get; set; }
        public long ticks { get; set; }
        public int isdel { get; set; }
        public DateTime createtime { get; set; }
        public long operatorid { get; set; }
    }

    /// <summary>
    /// 知识问题的回复项目
    /// </summary>
    public class QuestionAnswerItem
    {
        /// <summary>
        /// 回复ID
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// 回复内容
        /// </summary>
        public string answer { get; set; }
        /// <summary>
        /// 回复延迟
        /// </summary>
        public int span { get; set; }
        /// <summary>
        /// 内容类型
        /// </summary>
        public int contenttype { get; set; }
        /// <summary>
        /// 内容链接 图片/语音/超链接
        /// </summary>
        public string contentlink { get; set; }
        /// <summary>
        /// 封面
        /// </summary>
        public string coverimage { get; set; }
        /// <summary>
        /// 摘要
        /// </summary>
        public string summary { get; set; }
    }

    /// <summary>
    /// 知识库问题：所属分类和它的回复
    /// </summary>
    public class KnowledgeQuestionItem
    {
        public long id { get; set; }
        public long typeid { get; set; }
        public string question { get; set; }
        /// <summary>
        /// answers has no initializer, so it is null on a new instance until assigned, and callers
        /// must check it before adding or iterating.
        /// </summary>
        public List<QuestionAnswerItem> answers { get; set; }
        public long ticks { get; set; }
        public int isdel { get; set; }
    }
}
