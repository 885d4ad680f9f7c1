/*
 * Plain message types, each holding at most one property. StopLongRunningTaskMessage and Resend
 * carry no data, so their type alone identifies them.
 */
namespace AppClient.Messages
{
    public class CancelledMessage
    {
        public string Message { get; set; }
    }

    public class StartLongRunningTaskMessage
    {
        public int Time { get; set; }
    }

    public class StopLongRunningTaskMessage
    {
    }

    public class TickedMessage
    {
        public string Message { get; set; }
    }

    public class Resend
    {
    }

    public class PushOrderStatusMessage
    {
        public int Status { get; set; }
    }
}
