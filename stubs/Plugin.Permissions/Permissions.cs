// Stand-in for Plugin.Permissions (not served here): answers from the device's permission table.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Camera, LocationWhenInUse, Storage }

    public enum PermissionStatus { Denied, Granted }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    // The device's permission table, filled by the head: everything not denied is granted.
    public static class PermissionTable
    {
        public static HashSet<Permission> Denied = new HashSet<Permission>();

        internal static PermissionStatus Status(Permission permission) => Denied.Contains(permission) ? PermissionStatus.Denied : PermissionStatus.Granted;
    }

    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new PermissionsImpl();

        private class PermissionsImpl : IPermissions
        {
            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(PermissionTable.Status(permission));

            /// <summary>
            /// Answers at once from the table and never prompts, whereas Plugin.Permissions asks
            /// the user through the system dialog.
            /// </summary>
            public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
                Task.FromResult(permissions.Distinct().ToDictionary(p => p, PermissionTable.Status));
        }
    }
}
