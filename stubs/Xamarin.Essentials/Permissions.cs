// Stand-in for Xamarin.Essentials' Permissions: the phone's permission state. Statuses holds what the
// phone has for each permission class (Unknown when absent); UserAnswer is what the user answers when
// asked. Both are set by the host and tests.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    public static class Permissions
    {
        public static Dictionary<Type, PermissionStatus> Statuses { get; } = new Dictionary<Type, PermissionStatus>();

        public static PermissionStatus UserAnswer { get; set; } = PermissionStatus.Granted;

        public class BasePermission
        {
            public Task<PermissionStatus> CheckStatusAsync()
            {
                lock (Statuses)
                {
                    return Task.FromResult(Statuses.TryGetValue(GetType(), out var status) ? status : PermissionStatus.Unknown);
                }
            }

            public Task<PermissionStatus> RequestAsync()
            {
                lock (Statuses)
                {
                    if (!Statuses.TryGetValue(GetType(), out var status) || status != PermissionStatus.Granted)
                    {
                        status = UserAnswer;
                        Statuses[GetType()] = status;
                    }
                    return Task.FromResult(status);
                }
            }
        }

        public class LocationWhenInUse : BasePermission
        {
        }
    }
}
