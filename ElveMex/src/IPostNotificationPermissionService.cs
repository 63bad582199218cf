using System.Threading.Tasks;

namespace ElveMex
{
    /// <summary>
    /// Asks for the permission to post notifications where the platform needs one.
    /// </summary>
    public interface IPostNotificationPermissionService
    {
        Task CheckAndRequestPermissions();
    }
}
