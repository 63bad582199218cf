// Stand-in for the Plugin.BLE package: the phone's Bluetooth and the one heater near it, a plain
// device. PhoneBluetooth holds the state the host and tests set: whether Bluetooth is on, whether the
// heater is in range, and the heater itself (its serial, and what the app wrote to it).
// The heater is named "TMW<serial>" and advertises service 6E400001-B5A3-F393-E0A9-E50E24DCCA9E with
// five characteristics, in order: ssid, password, serial (reads "SN=<serial>\0" in ASCII), save flag,
// country. Each keeps what is written to it.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        internal static readonly BluetoothLE Instance = new BluetoothLE();

        public static IBluetoothLE Current => Instance;
    }

    public static class PhoneBluetooth
    {
        static bool isOn = true;

        public static bool IsOn
        {
            get => isOn;
            set
            {
                if (isOn == value)
                    return;
                isOn = value;
                CrossBluetoothLE.Instance.RaiseStateChanged(value ? BluetoothState.Off : BluetoothState.On);
            }
        }

        public static bool HeaterInRange { get; set; } = true;

        public static Heater Heater { get; } = new Heater();

        internal static bool HeaterReachable => IsOn && HeaterInRange;
    }

    class BluetoothLE : IBluetoothLE
    {
        public BluetoothState State => PhoneBluetooth.IsOn ? BluetoothState.On : BluetoothState.Off;

        public IAdapter Adapter { get; } = new Adapter();

        public event EventHandler<BluetoothStateChangedArgs> StateChanged;

        internal void RaiseStateChanged(BluetoothState oldState)
        {
            StateChanged?.Invoke(this, new BluetoothStateChangedArgs(oldState, State));
        }
    }

    class Adapter : IAdapter
    {
        public ScanMode ScanMode { get; set; }

        public int ScanTimeout { get; set; } = 10000;

        public event EventHandler ScanTimeoutElapsed;

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;

        public event EventHandler<DeviceEventArgs> DeviceConnected;

        // Raised by a radio that loses a link; the simulated link is never lost.
#pragma warning disable CS0067
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
#pragma warning restore CS0067

        // Scans for ScanTimeout milliseconds; the heater, when reachable, is discovered at once.
        public async Task StartScanningForDevicesAsync()
        {
            if (PhoneBluetooth.HeaterReachable)
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = PhoneBluetooth.Heater });
            await Task.Delay(ScanTimeout);
            ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
        }

        // Connecting takes a moment; DeviceConnected follows on the caller's context.
        public async Task ConnectToDeviceAsync(IDevice device)
        {
            await Task.Delay(100);
            if (!PhoneBluetooth.HeaterReachable)
                throw new DeviceConnectionException(device.Name, "The device is out of range.");
            DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = device });
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            return Task.CompletedTask;
        }
    }

    public class Heater : IDevice
    {
        readonly Characteristic[] characteristics;
        readonly IService service;

        public Heater()
        {
            characteristics = new[]
            {
                new Characteristic(Uuid(2)),
                new Characteristic(Uuid(3)),
                new Characteristic(Uuid(4), () => Encoding.ASCII.GetBytes("SN=" + Serial + "\0")),
                new Characteristic(Uuid(5)),
                new Characteristic(Uuid(6))
            };
            service = new Service(Uuid(1), this, characteristics);
        }

        public string Serial { get; set; } = "000001";

        public string Name => "TMW" + Serial;

        // What the app wrote, after the "key=" the app puts first ("staSSID=", "staPWD=", "country=").
        public string Ssid => Written(0);

        public string Password => Written(1);

        public string Country => Written(4);

        public bool Saved => characteristics[3].Value.Length == 1 && characteristics[3].Value[0] == 1;

        public Task<IReadOnlyList<IService>> GetServicesAsync()
        {
            return Task.FromResult<IReadOnlyList<IService>>(new[] { service });
        }

        public Task<int> RequestMtuAsync(int requestValue)
        {
            return Task.FromResult(requestValue);
        }

        string Written(int index)
        {
            string text = Encoding.ASCII.GetString(characteristics[index].Value);
            return text.Substring(text.IndexOf('=') + 1);
        }

        static Guid Uuid(int n)
        {
            return new Guid($"6E40000{n}-B5A3-F393-E0A9-E50E24DCCA9E");
        }
    }

    class Service : IService
    {
        readonly IReadOnlyList<ICharacteristic> characteristics;

        public Service(Guid id, IDevice device, IReadOnlyList<ICharacteristic> characteristics)
        {
            Id = id;
            Device = device;
            this.characteristics = characteristics;
        }

        public Guid Id { get; }

        public IDevice Device { get; }

        public Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync()
        {
            return Task.FromResult(characteristics);
        }
    }

    class Characteristic : ICharacteristic
    {
        readonly Func<byte[]> read;

        public Characteristic(Guid id, Func<byte[]> read = null)
        {
            Id = id;
            this.read = read;
        }

        public Guid Id { get; }

        public byte[] Value { get; private set; } = new byte[0];

        public Task<byte[]> ReadAsync()
        {
            return Task.FromResult(read != null ? read() : Value);
        }

        public Task<bool> WriteAsync(byte[] data)
        {
            Value = data;
            return Task.FromResult(true);
        }
    }
}
