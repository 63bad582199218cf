using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElveMex
{
    /// <summary>
    /// The Wi-Fi networks the device sees, and the one it is connected to.
    /// </summary>
    public interface INetworkHelper
    {
        Task<string> GetSSID();

        Task<List<string>> GetNetworkList();
    }
}
