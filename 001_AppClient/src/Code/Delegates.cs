using AppClient.Code.Models;
using Xamarin.Forms;

namespace AppClient.Code
{
    public delegate void OnSendFastReplyHandler(ReplyItem reply);

    /// <summary>
    /// act is an OpenTransferAct value.
    /// </summary>
    public delegate void OnTransferActHandler(int act, long sessionid);

    public delegate void OnPlayVoiceHandler(StackLayout layout, string url);

    public delegate void OnStopPlayVoiceHandler(StackLayout layout, string url);

    /// <summary>
    /// What the operator chose for an incoming transfer (TransferRequestMenuPage).
    /// </summary>
    public enum OpenTransferAct
    {
        Reject = 0,
        Accept = 1,
        Ignore = 2
    }
}

namespace AppClient.Views.Dialogue
{
    /// <summary>
    /// face is the chosen face image's source text.
    /// </summary>
    public delegate void SelectFaceHandler(string face);
}
