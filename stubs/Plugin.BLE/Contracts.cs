// Stand-in for the Plugin.BLE package (not served by the registry): only the types and members
// that the app calls. Adapter.cs and Camera.cs do the work behind them.
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions
{
    public enum DeviceState { Disconnected, Connecting, Connected }

    public struct ConnectParameters { }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public Contracts.IDevice Device { get; set; } = null!;
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    /// <summary>Thrown when a connect names a device that is not in range.</summary>
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(Guid deviceId, string message) : base($"{deviceId}: {message}") { }
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IBluetoothLE
    {
        IAdapter Adapter { get; }
    }

    public interface IAdapter
    {
        /// <summary>Milliseconds a scan lasts before ScanTimeoutElapsed is raised.</summary>
        int ScanTimeout { get; set; }
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        event EventHandler ScanTimeoutElapsed;
        Task StartScanningForDevicesAsync();
        Task DisconnectDeviceAsync(IDevice device);
        Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);
    }

    public interface IDevice
    {
        string Name { get; }
        Guid Id { get; }
        DeviceState State { get; }
        Task<IService?> GetServiceAsync(Guid id, CancellationToken cancellationToken = default);
    }

    public interface IService
    {
        Task<ICharacteristic?> GetCharacteristicAsync(Guid id);
    }

    public interface ICharacteristic
    {
        Task WriteAsync(byte[] data);
        /// <summary>The characteristic's value and a status, 0 when the read succeeded.</summary>
        Task<(byte[] data, int resultCode)> ReadAsync();
    }
}
