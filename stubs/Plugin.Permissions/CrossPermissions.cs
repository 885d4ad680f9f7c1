// Stands in for Plugin.Permissions' CrossPermissions: the device user taps "allow" when asked.
// A permission is Unknown until it is first requested and Granted from then on; the grants are
// remembered in plugin-permissions.txt under APPCLIENT_HOME (default ~/.appclient).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static Permissions Current { get; } = new Permissions();
    }

    public class Permissions
    {
        readonly object gate = new object();

        static string FilePath()
        {
            var home = Environment.GetEnvironmentVariable("APPCLIENT_HOME");
            if (string.IsNullOrEmpty(home))
                home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".appclient");
            return Path.Combine(home, "plugin-permissions.txt");
        }

        HashSet<string> Granted()
        {
            var path = FilePath();
            return File.Exists(path) ? new HashSet<string>(File.ReadAllLines(path).Where(l => l.Length > 0)) : new HashSet<string>();
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (gate)
                return Task.FromResult(Granted().Contains(permission.ToString()) ? PermissionStatus.Granted : PermissionStatus.Unknown);
        }

        // A rationale is only due after the user has declined once; this user never declines.
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            return Task.FromResult(false);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            lock (gate)
            {
                var granted = Granted();
                var result = new Dictionary<Permission, PermissionStatus>();
                foreach (var p in permissions)
                {
                    granted.Add(p.ToString());
                    result[p] = PermissionStatus.Granted;
                }
                var path = FilePath();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllLines(path, granted.OrderBy(g => g));
                return Task.FromResult(result);
            }
        }
    }
}
