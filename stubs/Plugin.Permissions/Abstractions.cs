// Stands in for Plugin.Permissions.Abstractions: the permission and status values the apps name.
namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        LocationWhenInUse
    }

    public enum PermissionStatus
    {
        Denied,
        Granted,
        Unknown
    }
}
