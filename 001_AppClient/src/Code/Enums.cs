namespace AppClient.Code
{
    public enum SearchEngine
    {
        none = 0,
        baidu,
        google,
        bing,
        sogou,
        so360,
        sm
    }

    /// <summary>
    /// Same numbers as DummyOperatorItem.status (0 is offline).
    /// </summary>
    public enum EnumOperatorStatus
    {
        online = 1,
        leave = 2,
        busy = 3,
        hide = 4
    }

    public enum EnumSelectedKind
    {
        visitor = 0
    }

    /// <summary>
    /// MessageItem.msgtype: 1 visitor, 2 operator, 3 system (DialoguePage.ShowMessage), 4 the
    /// visitor's rating with content 1-3 and other = remark (SystemMsgItem; the same fields
    /// SynchData stores as evaluate/evaluateremark), 14 operator closed the chat (DialoguePage:
    /// 客服主动断开会话). Numbers used without a member: 5 invitation, 6 online request, 7 and 9
    /// time-outs, 18, 21, 22, 31, 33, 34, 36-39, 41, 42.
    /// </summary>
    public enum EnumMsgType
    {
        unknown = 0,
        visitormsg = 1,
        operatormsg = 2,
        systemmsg = 3,
        operatorevaluatechat = 4,
        robotmsg = 8,
        operatorstatuschange = 10,
        visitorstatuschange = 11,
        modvisitor = 12,
        clearsession = 13,
        operatorclosechat = 14,
        operatortransferchat = 15,
        visitorendchat = 16,
        systemclosechat = 17,
        operatorefusechat = 19,
        visitorininputend = 20,
        visitorininputting = 23,
        chatexplain = 24
    }

    /// <summary>
    /// MessageItem.contenttype numbers (DialoguePage.AppendOperatorMsg). Constants, not an enum,
    /// because the code assigns them to the int field directly.
    /// </summary>
    public static class EnumInstantChatMessageType
    {
        public const int TEXT = 0;
        public const int IMAGE = 1;
        public const int LINK = 6;
        public const int CARD = 8;
    }

    /// <summary>
    /// ReplyItem.contenttype (ReplyItem.contenttxt: 1 image, 3 link, 4 voice); CONTENT (5) is sent
    /// as a card.
    /// </summary>
    public enum EnumInstantChatReplyContentType
    {
        IMAGE = 1,
        LINK = 3,
        CONTENT = 5
    }

    /// <summary>
    /// DummySessionItem.status: 0 is an ended chat.
    /// </summary>
    public static class EnumStatus
    {
        public const int IsFinished = 0;
    }

    [System.Flags]
    public enum EnumAccountPermission : long
    {
        k0 = 1,
        all = long.MaxValue
    }

    [System.Flags]
    public enum EnumOperatorPermission : long
    {
        k0 = 1,
        all = long.MaxValue
    }
}
