/*
 * Reports whether the stored user name, last name and email in Settings are all non-blank.
 */
namespace AppClient.Helpers
{    
    public static class UserDataHelper
    {
        public static bool IsUserDataCompleted()
        {
            return !string.IsNullOrWhiteSpace(Settings.UserName)
                && !string.IsNullOrWhiteSpace(Settings.UserLastName)
                && !string.IsNullOrWhiteSpace(Settings.UserEmail);
        }
    }
}
