/*
 * Holds the BLE identifiers and the JSON vocabulary shared with the camera: service and
 * characteristic UUIDs, the keys of request and reply dictionaries, the method names sent under
 * KEY_METHOD and the status strings read from KEY_RESULT. bluetooth_devices serializes a
 * dictionary built from these keys to JSON, writes it to the RX characteristic and reads the reply
 * from TX, so every value must match the device's side exactly.
 */
namespace DalriRio
{
    internal class bd_const
    {
        internal const string SERVICE_UUID = "325b5a32-338f-11ef-9454-0242ac120002";
        /// <summary>
        /// The app writes its requests here, through bluetooth_devices.guid_writer.
        /// </summary>
        internal const string CHARACTERISTIC_UUID_RX = "3829302e-338f-11ef-9454-0242ac120002"; //受信用
        /// <summary>
        /// The app reads replies here, through bluetooth_devices.guid_reader.
        /// </summary>
        internal const string CHARACTERISTIC_UUID_TX = "3cadaa80-338f-11ef-9454-0242ac120002"; //送信用

        internal const int SPLIT_SZ = 400;
        internal const string KEY_SERVERHTTP = "ser_http";
        internal const string KEY_SERVERURL = "ser_dom";
        internal const string KEY_SERVERPORT = "ser_port";
        internal const string KEY_SERVERPATH = "ser_path";
        internal const string KEY_SERVERPICTURE = "ser_pic";
        internal const string KEY_BATTERY = "Battery";
        /// <summary>
        /// Every request carries this key, with one of the MT_ names as its value, e.g.
        /// {"method":"auth","pin":"1234"} when checking a PIN.
        /// </summary>
        internal const string KEY_METHOD = "method";
        internal const string KEY_MODE = "mode";
        internal const string KEY_NAME = "name";
        internal const string KEY_PIN = "pin";
        internal const string KEY_USER = "user";
        internal const string KEY_PASS = "pass";
        internal const string KEY_LTE_WI_FI = "LTE";
        internal const string KEY_LTE_APN = "lte_apn";
        internal const string KEY_LTE_USER = "lte_user";
        internal const string KEY_LTE_PASS = "lte_pass";
        internal const string KEY_WI_SSID = "wi_ssid";
        internal const string KEY_WI_PASS = "wi_pass";
        internal const string KEY_CAM_SZ = "cam_sz";
        internal const string KEY_CAM_SZ_LIST = "cam_sz_list";
        internal const string KEY_CAP_RETRY = "cap_retry";
        internal const string KEY_CAM_IDX = "cam_idx";
        internal const string KEY_LED = "LED";
        /// <summary>
        /// Replies report their status under this key as one of the RSP_ strings; InputDialogPage
        /// accepts only RSP_OK.
        /// </summary>
        internal const string KEY_RESULT = "result";
        internal const string KEY_CAM_W = "cam_width";
        internal const string KEY_CAM_H = "cam_heght";
        internal const string KEY_CAM_DATA = "cam_data";
        internal const string KEY_CAM_LEN = "cam_len";
        internal const string KEY_IP = "ip";
        internal const string KEY_DHCP = "dhcp";
        internal const string KEY_GATEWAY = "gateway";
        internal const string KEY_STATIC_IP = "s_ip";
        internal const string KEY_STATIC_GW = "s_gw";
        internal const string KEY_STATIC_SUB = "s_sub";
        internal const string KEY_REBOOT_BLE = "reboot_ble";
        internal const string KEY_GET_LEN = "get_len";
        internal const string KEY_GET_IDX = "get_idx";
        internal const string KEY_GET_DATA = "get_data";
        internal const string KEY_REBOOT = "reboot";
        internal const string KEY_STATIC_DNS = "s_dns";
        internal const string KEY_VERSION = "ver";
        internal const string KEY_MAC_DEF = "mac_def";
        internal const string KEY_MAC_STATION = "mac_station";
        internal const string KEY_MAC_SOFT_AP = "mac_soft_ap";
        internal const string KEY_MAC_BLE = "mac_ble";
        internal const string KEY_MAC_ETH = "mac_eth";


        /// <summary>
        /// Sent with KEY_PIN to check the PIN typed in InputDialogPage.
        /// </summary>
        internal const string MT_AUTH = "auth";
        internal const string MT_SET = "set";
        internal const string MT_SET_REBOOT = "set_re";
        internal const string MT_RESET = "reset";
        internal const string MT_GET = "get";
        /// <summary>
        /// Same text as KEY_GET_IDX, which causes no clash, because method names are dictionary
        /// values and KEY_ constants are dictionary keys.
        /// </summary>
        internal const string MT_GET_DATA = "get_idx";
        internal const string MT_CAPTURE = "cap";
        internal const string MT_CAM_DATA = "cap_idx";
        internal const string MT_HTTP_SERVER = "http";

        internal const string RSP_OK = "ok";
        internal const string RSP_NG = "ng";
        internal const string RSP_ERR = "err";
    }
}
