// Stand-in for the Plugin.BLE package: the contracts, event args, exception and scan mode that
// BLEAdapter and AggiungiTermostato use. The phone's Bluetooth and the heater are in CrossBluetoothLE.cs.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions
{
    /// <summary>
    /// This stub offers only Balanced and LowLatency; Plugin.BLE also defines Passive and LowPower.
    /// </summary>
    public enum ScanMode
    {
        Balanced,
        LowLatency
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(string deviceName, string message) : base(message)
        {
            DeviceName = deviceName;
        }

        public string DeviceName { get; }
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    /// <summary>
    /// Only Unknown, On and Off exist here. Plugin.BLE also has states such as TurningOn,
    /// TurningOff, Unavailable and Unauthorized, which this stub can never report.
    /// </summary>
    public enum BluetoothState
    {
        Unknown,
        On,
        Off
    }

    public interface IBluetoothLE
    {
        BluetoothState State { get; }

        IAdapter Adapter { get; }

        event EventHandler<BluetoothStateChangedArgs> StateChanged;
    }

    public interface IAdapter
    {
        ScanMode ScanMode { get; set; }

        int ScanTimeout { get; set; }

        event EventHandler ScanTimeoutElapsed;

        event EventHandler<DeviceEventArgs> DeviceDiscovered;

        event EventHandler<DeviceEventArgs> DeviceConnected;

        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

        Task StartScanningForDevicesAsync();

        Task ConnectToDeviceAsync(IDevice device);

        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice
    {
        string Name { get; }

        Task<IReadOnlyList<IService>> GetServicesAsync();

        Task<int> RequestMtuAsync(int requestValue);
    }

    public interface IService
    {
        Guid Id { get; }

        IDevice Device { get; }

        Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync();
    }

    public interface ICharacteristic
    {
        Guid Id { get; }

        Task<byte[]> ReadAsync();

        Task<bool> WriteAsync(byte[] data);
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    using Plugin.BLE.Abstractions.Contracts;

    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class DeviceErrorEventArgs : DeviceEventArgs
    {
        public string ErrorMessage { get; set; }
    }

    public class BluetoothStateChangedArgs : System.EventArgs
    {
        public BluetoothStateChangedArgs(BluetoothState oldState, BluetoothState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public BluetoothState OldState { get; }

        public BluetoothState NewState { get; }
    }
}
