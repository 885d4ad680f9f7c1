/*
 * Receives JPush broadcasts for the app's category and acts on two of them. On registration it
 * stores the device's registration ID in Config.DeviceToken. When the user opens a notification,
 * it starts MainActivity with that notification's extras. The message-received,
 * notification-received and connection broadcasts are filtered in, but this class does nothing
 * beyond the base PushReceiver for them.
 */
using System;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

using CN.Jpush.Android.Service;
using CN.Jpush.Android.Api;

using AppClient.Code;

namespace AppClient.Droid
{
    [BroadcastReceiver]
    [IntentFilter(new[] { "cn.jpush.android.intent.REGISTRATION" }, Categories = new[] { "com.galmelio.jaltazo" })]
    [IntentFilter(new[] { "cn.jpush.android.intent.MESSAGE_RECEIVED" }, Categories = new[] { "com.galmelio.jaltazo" })]
    [IntentFilter(new[] { "cn.jpush.android.intent.NOTIFICATION_RECEIVED" }, Categories = new[] { "com.galmelio.jaltazo" })]
    [IntentFilter(new[] { "cn.jpush.android.intent.NOTIFICATION_OPENED" }, Categories = new[] { "com.galmelio.jaltazo" })]
    [IntentFilter(new[] { "cn.jpush.android.intent.CONNECTION" }, Categories = new[] { "com.galmelio.jaltazo" })]
    [Preserve(AllMembers = true)]
    public class NotificationReceiver : PushReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // The base PushReceiver handles each broadcast before the action checks below.
            base.OnReceive(context, intent);

            if (intent.Action == "cn.jpush.android.intent.NOTIFICATION_OPENED")
            {
                Bundle bundle = intent.Extras;

                // 获取附加字段
                string extraString = bundle.GetString("cn.jpush.android.EXTRA");
            }

            if (intent.Action == "cn.jpush.android.intent.REGISTRATION")
            {
                // Overwritten each time a registration broadcast arrives.
                Config.DeviceToken = JPushInterface.GetRegistrationID(context);
            }
            if (intent.Action == "cn.jpush.android.intent.MESSAGE_RECEIVED")
            {
            }
            if (intent.Action == "cn.jpush.android.intent.NOTIFICATION_OPENED")
            {
                Bundle bundle = intent.Extras;

                Intent i = new Intent(context, typeof(MainActivity));
                i.PutExtras(bundle);

                // NewTask is required because a receiver's context is not an activity. ClearTop
                // closes any activities above an existing MainActivity rather than stacking
                // another one on top.
                i.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
                context.StartActivity(i);
            }
            if (intent.Action == "cn.jpush.android.intent.NOTIFICATION_RECEIVED")
            {
            }
        }
    }
}
