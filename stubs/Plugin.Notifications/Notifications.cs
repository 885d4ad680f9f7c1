// Stand-in for Plugin.Notifications (not served here): there is no notification tray or vibrator,
// so a local notification prints "~~ notification <title>: <message>" and a vibration prints
// "~~ vibrate <ms>" through the FormsHost printing seam.
using Xamarin.Forms;

namespace Plugin.Notifications
{
    public class Notification
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public bool Vibrate { get; set; }
        public string Sound { get; set; }
    }

    public interface INotificationManager
    {
        void Send(Notification notification);
        void Vibrate(int ms);
    }

    public static class CrossNotifications
    {
        public static INotificationManager Current { get; } = new NotificationManager();
    }

    class NotificationManager : INotificationManager
    {
        public void Send(Notification notification)
        {
            Print("~~ notification " + notification.Title + ": " + notification.Message);
        }

        public void Vibrate(int ms)
        {
            Print("~~ vibrate " + ms);
        }

        static void Print(string line)
        {
            MessagingCenter.Send<object, string>(new object(), "FormsHost.Print", line);
        }
    }
}
