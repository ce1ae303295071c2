// Stand-in for the cameras in range (devices, not rebuilt): each one is read from devices.json,
// or from the file that the environment variable BLE_DEVICES names, and answers each JSON command
// written to its receive characteristic with one reply on its send characteristic.
using System.Text;
using System.Text.Json.Nodes;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE
{
    class Camera : IDevice, IService
    {
        // The camera's side of the protocol: it receives on RX and sends on TX.
        static readonly Guid ServiceUuid = Guid.Parse("325b5a32-338f-11ef-9454-0242ac120002");
        internal static readonly Guid RxUuid = Guid.Parse("3829302e-338f-11ef-9454-0242ac120002");
        internal static readonly Guid TxUuid = Guid.Parse("3cadaa80-338f-11ef-9454-0242ac120002");

        public string Name { get; }
        public Guid Id { get; } = Guid.NewGuid();
        public DeviceState State { get; internal set; }
        internal int ConnectMs { get; }
        internal bool Connectable { get; }
        readonly string pin;
        readonly JsonObject settings;
        /// <summary>The send characteristic's value: the reply to the last command.</summary>
        internal byte[] Reply { get; private set; } = [];

        Camera(JsonObject camera)
        {
            Name = (string)camera["name"]!;
            pin = camera["pin"]!.ToString();
            settings = camera["settings"]!.AsObject();
            ConnectMs = (int?)camera["connect_ms"] ?? 0;
            Connectable = (bool?)camera["connectable"] ?? true;
        }

        internal static List<Camera> LoadAll()
        {
            string path = Environment.GetEnvironmentVariable("BLE_DEVICES") ?? Path.Combine(AppContext.BaseDirectory, "devices.json");
            return JsonNode.Parse(File.ReadAllText(path))!.AsArray().Select(c => new Camera(c!.AsObject())).ToList();
        }

        /// <summary>A new device over the same camera and settings.</summary>
        internal Camera Link() => (Camera)MemberwiseClone();

        public Task<IService?> GetServiceAsync(Guid id, CancellationToken cancellationToken = default) =>
            Task.FromResult<IService?>(id == ServiceUuid ? this : null);

        public Task<ICharacteristic?> GetCharacteristicAsync(Guid id) =>
            Task.FromResult<ICharacteristic?>(id == RxUuid || id == TxUuid ? new Characteristic(this, id) : null);

        /// <summary>Runs one command and keeps its reply for the next read.</summary>
        internal void Receive(byte[] data)
        {
            var command = JsonNode.Parse(Encoding.UTF8.GetString(data))!.AsObject();
            var reply = new JsonObject();
            switch ((string?)command["method"])
            {
                case "auth":
                    reply["result"] = command["pin"]?.ToString() == pin ? "ok" : "ng";
                    break;
                case "get":
                    reply = settings.DeepClone().AsObject();
                    reply["result"] = "ok";
                    break;
                case "set":
                    foreach (var (key, value) in command)
                        if (key != "method") settings[key] = value?.DeepClone();
                    reply["result"] = "ok";
                    break;
                default:
                    reply["result"] = "err";
                    break;
            }
            Reply = Encoding.UTF8.GetBytes(reply.ToJsonString());
        }
    }

    class Characteristic : ICharacteristic
    {
        readonly Camera camera;
        readonly Guid id;
        public Characteristic(Camera camera, Guid id) => (this.camera, this.id) = (camera, id);

        public Task WriteAsync(byte[] data)
        {
            if (id != Camera.RxUuid) throw new InvalidOperationException("This characteristic cannot be written.");
            camera.Receive(data);
            return Task.CompletedTask;
        }

        /// <summary>Status 2 (read not permitted) on the receive characteristic.</summary>
        public Task<(byte[] data, int resultCode)> ReadAsync() =>
            Task.FromResult(id == Camera.TxUuid ? (camera.Reply, 0) : (Array.Empty<byte>(), 2));
    }
}
