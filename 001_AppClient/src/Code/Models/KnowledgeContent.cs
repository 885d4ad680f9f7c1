/*
 * Groups type and question lists, each created empty, in a class marked [Serializable].
 */
using System;
using System.Collections.Generic;

namespace AppClient.Code.Models
{
    [Serializable]
    public class KnowledgeContent
    {
        public List<KnowledgeTypeItem> KnowledgeTypeList = new List<KnowledgeTypeItem>();
        public List<KnowledgeQuestionItem> KnowledgeQuestionList = new List<KnowledgeQuestionItem>();
    }
}
