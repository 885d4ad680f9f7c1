namespace AppClient.Helpers
{
    public static class PushNotificationHelper
    {
        /// <summary>
        /// Clears the order notifications from the tray. The tray belongs to the platform head,
        /// which this build does not have (pushes arrive as messages), so there is nothing to clear.
        /// </summary>
        public static void RemoveAllNotification()
        {
        }
    }
}
