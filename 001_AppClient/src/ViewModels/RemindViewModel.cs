using AppClient.Code;

namespace AppClient.ViewModels
{
    /// <summary>
    /// RemindPage's view model: the four switches as Config holds
    /// them (1 on, 0 off); the page's OnChanged handlers write changes back to Config.
    /// </summary>
    public class RemindViewModel
    {
        public bool NewChatRemind { get; set; } = Config.NewChatRemind == 1;
        public bool NewMsgRemind { get; set; } = Config.NewMsgRemind == 1;
        public bool ShakeRemind { get; set; } = Config.ShakeRemind == 1;
        public bool ReceivePush { get; set; } = Config.ReceivePush == 1;
    }
}
