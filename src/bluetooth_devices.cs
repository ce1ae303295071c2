using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using System.Text;
using System.Text.Json;

namespace DalriRio
{
    internal static class bluetooth_devices
    {
        internal static IBluetoothLE? _BluetoothLe;
        internal static IAdapter? _adapter;
        internal static IDevice? device = null;

        internal static IService? service;
        internal static ICharacteristic? BTreader;
        internal static ICharacteristic? BTwriter;

        internal static Encoding enc = Encoding.UTF8;
        internal static bool Auth = false;

        internal static string bleName = "";
        internal static string blePin = "";
        internal static string CamIP = "";

        // bd_const names the characteristics from the camera's side: it receives on RX (the
        // app's writer) and sends on TX (the app's reader).
        internal static string guid_service = bd_const.SERVICE_UUID;
        internal static string guid_reader = bd_const.CHARACTERISTIC_UUID_TX;
        internal static string guid_writer = bd_const.CHARACTERISTIC_UUID_RX;

        /// <summary>
        /// Sends one JSON command and reads back one reply. Returns null when the read status is
        /// non-zero. Values are deserialized as object, so each one arrives as a JsonElement.
        /// </summary>
        internal static async Task<Dictionary<string, object>?> Query(Dictionary<string, object> dict, int wait_time = 100)
        {
            Dictionary<string, object>? result = null;
            string s_dict = JsonSerializer.Serialize(dict);
            byte[] msg = enc.GetBytes(s_dict);
            await BTwriter.WriteAsync(msg);
            // Gives the camera wait_time milliseconds to prepare its reply before reading,
            // without blocking the calling thread.
            await Task.Delay(wait_time);
            var res = await BTreader.ReadAsync();
            if (res.resultCode == 0)
            {
                string v = enc.GetString(res.data);
                result = JsonSerializer.Deserialize<Dictionary<string, object>>(v);
            }
            return result;
        }
    }
}
