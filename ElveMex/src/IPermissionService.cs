using System.Threading.Tasks;

namespace ElveMex
{
    /// <summary>
    /// Asks the platform for the Bluetooth permissions; true when they are granted.
    /// </summary>
    public interface IPermissionService
    {
        Task<bool> RequestBlePermissions();
    }
}
