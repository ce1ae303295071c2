// Stand-in for the Plugin.BLE package (not served by the registry): the phone's Bluetooth LE
// radio. It scans the cameras of Camera.LoadAll and connects to them.
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        static readonly Lazy<IBluetoothLE> current = new(() => new BluetoothLE());
        public static IBluetoothLE Current => current.Value;
    }

    class BluetoothLE : IBluetoothLE
    {
        public IAdapter Adapter { get; } = new Adapter(Camera.LoadAll());
    }

    class Adapter : IAdapter
    {
        readonly List<Camera> cameras;
        public Adapter(List<Camera> cameras) => this.cameras = cameras;

        public int ScanTimeout { get; set; } = 10000;
        public event EventHandler<DeviceEventArgs>? DeviceDiscovered;
        public event EventHandler? ScanTimeoutElapsed;

        /// <summary>
        /// Reports each camera in range from the radio's thread, then times out. While the
        /// environment variable BLE_OFF is set, the radio is off and the scan fails.
        /// </summary>
        public Task StartScanningForDevicesAsync() => Task.Run(async () =>
        {
            if (Environment.GetEnvironmentVariable("BLE_OFF") != null) throw new InvalidOperationException("Bluetooth is off.");
            foreach (var camera in cameras)
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = camera });
            await Task.Delay(ScanTimeout);
            ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
        });

        /// <summary>
        /// Hands back a new device for the link, as a phone's radio does; the scanned one stays
        /// Disconnected. The link takes the camera's connect_ms; a cancel during it leaves the link
        /// Disconnected and throws. A camera that is not connectable stays Disconnected.
        /// </summary>
        public async Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            var link = (cameras.FirstOrDefault(c => c.Id == deviceGuid)
                ?? throw new DeviceConnectionException(deviceGuid, "no device in range has this id")).Link();
            link.State = DeviceState.Connecting;
            try
            {
                await Task.Delay(link.ConnectMs, cancellationToken);
            }
            finally
            {
                link.State = link.Connectable && !cancellationToken.IsCancellationRequested ? DeviceState.Connected : DeviceState.Disconnected;
            }
            return link;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            ((Camera)device).State = DeviceState.Disconnected;
            return Task.CompletedTask;
        }
    }
}
