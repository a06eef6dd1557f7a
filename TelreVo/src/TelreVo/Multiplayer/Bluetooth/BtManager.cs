/*
 * Runs a two-role Bluetooth multiplayer session in which the local device acts as either client or
 * server. It adds the Bluetooth, listener and client components to its own GameObject and keeps
 * the local device, a list of remote devices and a history of id renames. FindServer or FindClient
 * gives the local device a random id and starts searching or advertising. Once OpenForConnection
 * is set, each new link starts a handshake, and incoming packets are inflated and routed by their
 * first byte to handlers that read length-prefixed ids, look up devices and raise the public
 * events. The handlers dereference CurrentDevice and DeviceIdChangeHistory, which only FindServer
 * and FindClient create, so one of them must run before traffic arrives.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using Ionic.Zlib;

namespace TelreVo.Multiplayer.Bluetooth
{
    public class BtManager : MonoBehaviour
    {
        /// <summary>
        /// Travels as a single byte in command packets: 0 is REQUEST_DISCONNECT, which a client
        /// sends to a server, and 1 is DO_DISCONNECT, which a server sends back or sends on its
        /// own.
        /// </summary>
        public enum ECOMMAND_NAME { ECN_COMMAND_REQUEST_DISCONNECT, ECN_COMMAND_DO_DISCONNECT };

        /// <summary>
        /// Also travels as a byte in the device-connect packet, where 1 means client and 2 means
        /// server, so the order of these values is part of the packet format.
        /// </summary>
        public enum ECONNECTION_STATE
        {
            ECS_DISCONNECTED,
            ECS_CLIENT,
            ECS_SERVER
        };

        /// <summary>
        /// The first byte of every inflated packet, from DEVCONN = 0 to SENDBROADCAST = 4; EMT_MAX
        /// has no handler in handshakeDataReceived.
        /// </summary>
        public enum EMESSAGE_TYPE
        {
            // handshake
            EMT_HANDSHAKE_DEVCONN,
            EMT_HANDSHAKE_SETDEVID,
            EMT_HANDSHAKE_COMMAND,
            EMT_HANDSHAKE_SENDDATA,
            EMT_HANDSHAKE_SENDBROADCAST,

            EMT_MAX,
        };

        /// <summary>
        /// Starts at 0 (ECS_DISCONNECTED); OnConnected copies ecsInit into it when a link is
        /// accepted.
        /// </summary>
        private ECONNECTION_STATE ecsCurrent = new ECONNECTION_STATE();    // current connection state
        /// <summary>
        /// StartConnection sets this to the requested role, and OnConnected adopts it for
        /// ecsCurrent.
        /// </summary>
        private ECONNECTION_STATE ecsInit = new ECONNECTION_STATE();       // when halt, before halt, no matter changeto it has to be .disconnect
        private bool dataDirty;

        /// <summary>
        /// Ids of linked peers as the listener reports them; changeRemoteDeviceId renames entries,
        /// OnDisconnected removes them and DebugSendTime sends to each.
        /// </summary>
        private HashSet<string> connectedDevices = new HashSet<string>();
        /// <summary>
        /// Passed to SearchDevice or Discoverable in StartConnection, so both sides must use the
        /// same value to find each other.
        /// </summary>
        public static string uuidService = "78af4efe-5d87-4c12-800f-ffb14b053347";
        public static string uuidCharacteristic = "f94c6b71-1209-4c87-add4-9eacbc902b8b";
        /// <summary>
        /// Shared by every instance; CommonReceive inflates into it and copies the exact byte count
        /// out before dispatch, so an inflated message is capped at 8192 bytes.
        /// </summary>
        private static byte[] readBuffer = new byte[8192];
        public Action<string, string> onBtEventDeviceConnected { get; set; }
        public Action<string, string> onBtEventDeviceDisconnected { get; set; }  // device Id/name maybe unknown at this point
        public Action<byte[]> onBtEventDataSent { get; set; }
        public Action<byte[]> onBtEventDataReceived { get; set; }
        public Action<string, byte[]> onBtEventReceivedSpecific { get; set; }
        public Action<string, byte[]> onBtEventReceivedBroadcast { get; set; }
        /// <summary>
        /// The first argument is 1 for client discovery and 2 for server discoverability; the
        /// second is the state value from the listener.
        /// </summary>
        public Action<int, int> onBtEventAndroidDiscoverability { get; set; }  // second one is timer

        // singleton of self
        public static BtManager Instance { get; private set; }
        // singleton of corebluetooth
        public static Bluetooth BluetoothScript { get; private set; }
        // singleton of corebluetootheventlistener
        public static BluetoothEventListener BluetoothEventListenerScript { get; private set; }
        // singleton of btclient
        public static BtClient BtClientScript { get; private set; }

        /// <summary>
        /// Replaced on each FindServer or FindClient; its DeviceId is compared against the target
        /// id inside incoming packets.
        /// </summary>
        public NetworkDevice CurrentDevice { get; private set; }
        /// <summary>
        /// Created in Awake and recreated by FindServer and FindClient; the lookups cast each entry
        /// to BtDevice.
        /// </summary>
        public List<NetworkDevice> AllDeviceList { get; private set; }
        /// <summary>
        /// Filled by changeRemoteDeviceId, keyed by its first argument; OnDisconnected resolves ids
        /// through it and removes entries.
        /// </summary>
        public Dictionary<string, string> DeviceIdChangeHistory { get; private set; }
        /// <summary>
        /// While false, OnConnected ignores new links, so no handshake starts.
        /// </summary>
        public bool OpenForConnection { get; set; }

        // Added for processing Handshake messages static
        public static bool MatchKey(string key, string message)
        {
            return BtStreamHelper.MatchKey(key, message);
        }

        public ECONNECTION_STATE ConnectionStateCurrent
        {
            get { return ecsCurrent; }
            private set { ecsCurrent = value; }
        }

        public ECONNECTION_STATE ConnectionStateInit
        {
            get { return ecsInit; }
            set { ecsInit = value; }
        }

        public HashSet<string> ConnectedDevices
        {
            get { return connectedDevices; }
        }

        /// <summary>
        /// Always reports false.
        /// </summary>
        public bool IsLE()
        {
            return false;
        }

        /// <summary>
        /// Only the first instance sets the statics and adds the components; a later instance
        /// leaves them as they are and has no AllDeviceList of its own.
        /// </summary>
        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                BluetoothEventListenerScript = gameObject.AddComponent<BluetoothEventListener>();
                BluetoothScript = gameObject.AddComponent<Bluetooth>();
                BtClientScript = gameObject.AddComponent<BtClient>();
                AllDeviceList = new List<NetworkDevice>();
            }
        }

        /// <summary>
        /// Points the listener's connect, disconnect and discovery callbacks here; data callbacks
        /// are attached later, in OnConnected.
        /// </summary>
        public void Initialize()
        {
            ecsCurrent = ECONNECTION_STATE.ECS_DISCONNECTED;
            BluetoothEventListener.Instance.onConnected = OnConnected;
            BluetoothEventListener.Instance.onDisconnected = OnDisconnected;
            BluetoothEventListener.Instance.onServerDiscoverable = OnServerDiscoverableStateChange;
            BluetoothEventListener.Instance.onClientDiscovery = OnClientDiscoveryStateChange;
        }

        /// <summary>
        /// Reports server discoverability changes with code 2.
        /// </summary>
        public void OnServerDiscoverableStateChange(int iState)
        {
            Debug.Log("BtManager.OnServerDiscoverableStateChange: " + iState);
            if (onBtEventAndroidDiscoverability != null)
                onBtEventAndroidDiscoverability(2, iState);
        }

        /// <summary>
        /// Reports client discovery changes with code 1.
        /// </summary>
        public void OnClientDiscoveryStateChange(int iState)
        {
            Debug.Log("BtManager.OnClientDiscoveryStateChange: " + iState);
            if (onBtEventAndroidDiscoverability != null)
                onBtEventAndroidDiscoverability(1, iState);
        }

        public void ExtendDiscoverability()
        {
            Debug.Log("ExtendDiscoverability");
            Bluetooth.Instance.ExtendDiscoverability();
        }

        public void DisconnectDevice(string szDeviceId)
        {
        }

        // Handshake Beginnings 0

        // Client->Server
        void handshakeDeviceConnected(string szDeviceId)
        {
            // First handshake packet to a newly linked peer; the peer answers in
            // onReceiveHandshakeDevConn.
            BtDevice.sendHandshakeDevConn(szDeviceId);
        }

        // Server
        // Client
        private void handshakeDataReceived(byte[] byData)
        {
            // Rejects empty input before byData[0] is read.
            if (byData == null || byData.Length == 0)
            {
                Debug.Log("BtManager.handshakeDataReceived error 0! empty message");
                return;
            }
            string szMessage = BtStreamHelper.GetString(byData);
            Debug.Log("BtManager.handshakeDataReceived byte: " + byData[0] + " => " + szMessage);
            // Dispatches on the type byte; a value with no branch is dropped without a log.
            if (byData[0] == (byte)EMESSAGE_TYPE.EMT_HANDSHAKE_DEVCONN)
            {
                // first stage of hand shake devconn, pass in both local device Id and remote Device Id
                onReceiveHandshakeDevConn(byData);
            }
            else if (byData[0] == (byte)EMESSAGE_TYPE.EMT_HANDSHAKE_SETDEVID)
            {
                // client's "req verify" handed again by server's handshake
                onReceiveHandshakeSetDeviceid(byData);
            }
            else if (byData[0] == (byte)EMESSAGE_TYPE.EMT_HANDSHAKE_COMMAND)
            {
                // both server/client's command, data, broadcast
                onReceiveHandshakeCommand(byData);
            }
            else if (byData[0] == (byte)EMESSAGE_TYPE.EMT_HANDSHAKE_SENDDATA)
            {
                onReceiveHandshakeSendData(byData);
            }
            else if (byData[0] == (byte)EMESSAGE_TYPE.EMT_HANDSHAKE_SENDBROADCAST)
            {
                onReceiveHandshakeSendBroadcast(byData);
            }
        }

        void onReceiveHandshakeDevConn(byte[] byData)
        {
            Debug.Log("BtManager.onReceiveHandshakeDevConn_New: " + BtStreamHelper.GetString(byData));
            // The layout is [type][len][sender id][len][target id][role byte][broadcast data...];
            // with two 8-byte ids such as "C^3f9a0b", the role byte sits at index 19 and the
            // broadcast data starts at 20.
            int iIndex = 1;

            string szLocalDevId = BtStreamHelper.ReadString(byData, ref iIndex);
            Debug.Log("BtManager.onReceiveHandshakeDevConn_New: szLocalDevId: " + szLocalDevId);

            string szRemoteDevId = BtStreamHelper.ReadString(byData, ref iIndex);
            Debug.Log("BtManager.onReceiveHandshakeDevConn_New: szRemoteDevId: " + szRemoteDevId);

            // A failed ReadString returns null, and the index check ensures the role byte exists;
            // the broadcast data may have length zero.
            if (szLocalDevId == null || szRemoteDevId == null || iIndex >= byData.Length)
            {
                Debug.Log("BtManager.onReceiveHandshakeDevConn error 1! malformed message");
                return;
            }

            int iConnectionType = byData[iIndex];
            iIndex++;

            // left over is broadcastdata
            int iLength = byData.Length - iIndex;
            byte[] byBroadcastData = new byte[iLength];
            Buffer.BlockCopy(byData, iIndex, byBroadcastData, 0, iLength);

            Debug.Log("BtManager.onReceiveHandshakeDevConn_New : " + szLocalDevId + ", " + szRemoteDevId + " type: " + iConnectionType);

            // A known sender id means this stage already ran for it, so a repeated packet is
            // ignored.
            BtDevice device = getDevice(szLocalDevId);    
            if (!object.ReferenceEquals(device, null))
            {
                Debug.Log("BtManager.onReceiveHandshakeDevConn error 3! device handshaking might have completed previously!");
                return;
            }

            // Only complementary roles proceed; client-client or server-server pairs create no
            // device and get no reply.
            if (CurrentDevice.ConnectionState == ECONNECTION_STATE.ECS_CLIENT && iConnectionType == (int)ECONNECTION_STATE.ECS_SERVER)
            {
                Debug.Log("BtManager.onReceiveHandshakeDevConn I AM CLIENT");

                // Records the peer with the opposite role and its broadcast data, then answers
                // with SETDEVID carrying both ids.
                device = createDevice(szLocalDevId);
                device.ConnectionState = ECONNECTION_STATE.ECS_SERVER;
                device.BroadcastData = byBroadcastData;

                BtDevice.sendHandshakeSetDeviceid(szLocalDevId, szRemoteDevId);
            }
            else if (CurrentDevice.ConnectionState == ECONNECTION_STATE.ECS_SERVER && iConnectionType == (int)ECONNECTION_STATE.ECS_CLIENT)
            {
                Debug.Log("BtManager.onReceiveHandshakeDevConn I AM SERVER");

                device = createDevice(szLocalDevId);
                device.ConnectionState = ECONNECTION_STATE.ECS_CLIENT;
                device.BroadcastData = byBroadcastData;

                BtDevice.sendHandshakeSetDeviceid(szLocalDevId, szRemoteDevId);
            }
        }


        // client
        void onReceiveHandshakeSetDeviceid(byte[] byData)
        {
            Debug.Log("BtManager.onReceiveHandshakeSetDeviceid: " + BtStreamHelper.GetString(byData));
            int iIndex = 1;

            // Four length-prefixed ids in fixed order: old sender id, target id, new sender id,
            // new target id.
            string szOldLocalId = BtStreamHelper.ReadString(byData, ref iIndex);
            string szMyRemoteId = BtStreamHelper.ReadString(byData, ref iIndex);
            string szNewLocalId = BtStreamHelper.ReadString(byData, ref iIndex);
            string szNewRemoteId = BtStreamHelper.ReadString(byData, ref iIndex);

            Debug.Log("BtManager.onReceiveHandshakeSetDeviceid: " + szOldLocalId + ", " + szMyRemoteId + ", " + szNewLocalId + ", " + szNewRemoteId);

            // The device must already exist from the device-connect stage.
            BtDevice device = getDevice(szOldLocalId);
            if (object.ReferenceEquals(device, null))
            {
                Debug.Log("BtManager.onReceiveHandshakeSetDeviceid error 2!" + device);
                return;
            }

            if (szNewLocalId == null)
            {
                Debug.Log("BtManager.onReceiveHandshakeSetDeviceid error 1! malformed message");
                return;
            }

            // Acts only when the packet targets this device's id; otherwise it is logged and
            // dropped.
            if (CurrentDevice.DeviceId.Equals(szMyRemoteId))
            {
                changeRemoteDeviceId(szNewLocalId, szOldLocalId);
                // Re-fetched after the rename so the event reports the record's current id and
                // address.
                device = getDevice(szOldLocalId);

                // now the connection between client/server handshake is completed, both sides have both their own ID and the other parties' ID
                if (onBtEventDeviceConnected != null)
                {
                    Debug.Log("BtManager.onReceiveHandshakeSetDeviceid about to call onBtEventDeviceConnected: " + device.DeviceId + " : " + device.DeviceAddr);
                    onBtEventDeviceConnected(device.DeviceId, device.DeviceAddr);
                }
                else
                {
                    Debug.Log("BtManager.onReceiveHandshakeSetDeviceid onBtEventDeviceConnected IS NULL!");
                }
            }
            else
            {
                Debug.Log("BtManager.onReceiveHandshakeSetDeviceid NOT FOR ME! " + CurrentDevice.DeviceId + " != " + szMyRemoteId);
            }
        }

        /// <summary>
        /// Renames a peer in four places: the platform peripheral name, connectedDevices, the
        /// history and the device record found by szNewDevId, whose address becomes szOldDevId.
        /// </summary>
        void changeRemoteDeviceId(string szOldDevId, string szNewDevId)
        {
            Debug.Log("BtManager.changeRemoteDeviceId: " + szOldDevId + ", " + szNewDevId);
            bool bContains = DeviceIdChangeHistory.ContainsValue(szNewDevId);
            // A target id that is already a history value is refused, so no id is the target of
            // two renames.
            if (bContains)
            {
                Debug.Log("BtManager.changeRemoteDeviceId: CHANGING IS NOT ALLOWED " + szOldDevId + " => " + szNewDevId);
                return;
            }
            
            Bluetooth.Instance.ChangeInternalPeripheralName(szOldDevId, szNewDevId);
            connectedDevices.Remove(szOldDevId);
            connectedDevices.Add(szNewDevId);

            // Dropping an existing key first keeps Dictionary.Add from throwing on a repeated
            // rename of the same id.
            if (DeviceIdChangeHistory.ContainsKey(szOldDevId))
                DeviceIdChangeHistory.Remove(szOldDevId);
            DeviceIdChangeHistory.Add(szOldDevId, szNewDevId);

            foreach (string szDeviceId in connectedDevices)
            {
                Debug.Log("BtManager.changeRemoteDeviceId connectedDevice: " + szDeviceId);
            }

            BtDevice aDevice = getDevice(szNewDevId);
            aDevice.DeviceAddr = szOldDevId;
            Debug.Log("BtManager.changeRemoteDeviceId affected device: " + aDevice);
        }

        // server or client
        void onReceiveHandshakeCommand(byte[] byData)
        {
            Debug.Log("BtManager.onReceiveHandshakeCommand: " + BtStreamHelper.GetString(byData));
            int iIndex = 1;

            // The layout is [type][sender id][target id][command byte][payload...].
            string szLocalDeviceId = BtStreamHelper.ReadString(byData, ref iIndex);
            string szMyRemoteDeviceId = BtStreamHelper.ReadString(byData, ref iIndex);
            // The command byte must exist after the two ids.
            if (iIndex >= byData.Length)
            {
                Debug.Log("BtManager.onReceiveHandshakeCommand error 1! malformed message");
                return;
            }
            byte byCommand = byData[iIndex];
            iIndex++;
            byte[] byDataLeft = BtStreamHelper.ReadBytes(byData, ref iIndex, byData.Length - iIndex);

            if (byDataLeft != null)
                Debug.Log("Suppress Warning");

            BtDevice device = getDevice(szLocalDeviceId);
            if (object.ReferenceEquals(device, null))
            {
                Debug.Log("BtManager.onReceiveHandshakeCommand error 2!" + device);
                return;
            }

            // Only commands addressed to this device are run.
            if (CurrentDevice.DeviceId.Equals(szMyRemoteDeviceId))
            {
                switch (byCommand)
                {
                    case (byte)ECOMMAND_NAME.ECN_COMMAND_REQUEST_DISCONNECT:
                        {
                            // A server answers a request with DO_DISCONNECT to the requester, then
                            // cleans up its own side at once; a client receiving a request does
                            // nothing.
                            if (CurrentDevice.ConnectionState == ECONNECTION_STATE.ECS_SERVER)
                            {
                                byte[] byBroadcastData = BtStreamHelper.GetBytes("RequestDisconnect");
                                BtDevice.sendHandshakeCommand(szLocalDeviceId, ECOMMAND_NAME.ECN_COMMAND_DO_DISCONNECT, byBroadcastData);
                                OnDisconnected(szLocalDeviceId, szLocalDeviceId);
                            }
                            break;
                        }
                    case (byte)ECOMMAND_NAME.ECN_COMMAND_DO_DISCONNECT:
                        {
                            // A client drops the platform link on DO_DISCONNECT, then cleans up
                            // locally; a server receiving it does nothing.
                            if (CurrentDevice.ConnectionState == ECONNECTION_STATE.ECS_CLIENT)
                            {
                                Bluetooth.Instance.DisconnectDevice(szLocalDeviceId);
                                OnDisconnected(szLocalDeviceId, szLocalDeviceId);
                            }
                            break;
                        }
                    default:
                        {
                            Debug.Log("BtManager.onReceiveHandshakeCommand UNKNOWN COMMAND: " + byCommand);
                            break;
                        }
                }
            }
            else
            {
                Debug.Log("BtManager.onReceiveHandshakeCommand error 3!");
            }
        }

        // server or client
        void onReceiveHandshakeSendData(byte[] byData)
        {
            // The layout is [type][sender id][target id][payload...]; the payload is every
            // remaining byte and may be empty.
            int iIndex = 1;

            string szLocalDeviceId = BtStreamHelper.ReadString(byData, ref iIndex);
            string szMyRemoteDeviceId = BtStreamHelper.ReadString(byData, ref iIndex);
            byte[] byDataToSend = BtStreamHelper.ReadBytes(byData, ref iIndex, byData.Length - iIndex);

            BtDevice device = getDevice(szLocalDeviceId);
            if (object.ReferenceEquals(device, null))
            {
                Debug.Log("BtManager.onReceiveHandshakeSendData error 2!" + device);
                return;
            }

            // Delivers to both the general and the per-sender event only when this device is the
            // target.
            if (CurrentDevice.DeviceId.Equals(szMyRemoteDeviceId))
            {
                if (onBtEventDataReceived != null)
                    onBtEventDataReceived(byDataToSend);
                if (onBtEventReceivedSpecific != null)
                    onBtEventReceivedSpecific(szLocalDeviceId, byDataToSend);
            }
            else
            {
                Debug.Log("BtManager.onReceiveHandshakeSendData error 3! NOT FOR ME, FOR: " + szMyRemoteDeviceId + " I AM: " + CurrentDevice.DeviceId);
            }
        }

        void onReceiveHandshakeSendData_Old(byte[] byData)
        {
            // Older text format: fields split on '~', where field 1 is the sender, field 2 the
            // target and field 3 onward the data.
            string szMessage = BtStreamHelper.GetString(byData);
            Debug.Log("BtManager.onReceiveHandshakeSendData: " + szMessage);
            if (szMessage == null)
            {
                Debug.Log("BtManager.onReceiveHandshakeSendData error 0!");
                return;
            }

            char[] szCommandDelimiter = { '~' };
            string[] szCommands = szMessage.Split(szCommandDelimiter);
            if (szCommands.Length < 4)
            {
                Debug.Log("BtManager.onReceiveHandshakeSendData error 1!");
                return;
            }

            BtDevice device = getDevice(szCommands[1]);
            if (object.ReferenceEquals(device, null))
            {
                Debug.Log("BtManager.onReceiveHandshakeSendData error 2!" + device);
                return;
            }

            // if the command comes through local socket, or not from stream
            if (CurrentDevice.DeviceId.Equals(szCommands[2]))
            {
                // the actual data delivery
                byte[] byDataToSend = BtStreamHelper.GetBytes(szCommands[3]);
                if (onBtEventDataReceived != null)
                {
                    onBtEventDataReceived(byDataToSend);
                }
                if (onBtEventReceivedSpecific != null)
                {
                    // Rejoins every field from 3 onward with '~', so data "hi~there" split into
                    // two fields arrives as "hi~there" again.
                    string szTotalDataToSend = szCommands[3];
                    for (int i = 4; i < szCommands.Length; i++)
                    {
                        szTotalDataToSend = szTotalDataToSend + "~" + szCommands[i];
                    }
                    onBtEventReceivedSpecific(szCommands[1], BtStreamHelper.GetBytes(szTotalDataToSend));
                }
            }
            else
            {
                Debug.Log("BtManager.onReceiveHandshakeSendData error 3! NOT FOR ME, FOR: " + szCommands[2] + " I AM: " + CurrentDevice.DeviceId);
            }

        }

        // server or client
        void onReceiveHandshakeSendBroadcast(byte[] byData)
        {
            // The layout is [type][sender id][payload...], with no target id, so every receiver
            // that knows the sender accepts it.
            int iIndex = 1;

            string szLocalDevId = BtStreamHelper.ReadString(byData, ref iIndex);
            byte[] byDataToSend = BtStreamHelper.ReadBytes(byData, ref iIndex, byData.Length - iIndex);

            // check on the device id
            BtDevice device = getDevice(szLocalDevId);
            // Broadcasts from an unknown sender are dropped before any event fires.
            if (object.ReferenceEquals(device, null))
            {
                Debug.Log("BtManager.onReceiveHandshakeSendBroadcast error 2!" + szLocalDevId + " NOT FOUND!");
                return;
            }
            
            if (onBtEventDataReceived != null)
                onBtEventDataReceived(byDataToSend);
            if (onBtEventReceivedBroadcast != null)
                onBtEventReceivedBroadcast(szLocalDevId, byDataToSend);

            // After raising its own events, a server re-sends the payload as a broadcast.
            if (CurrentDevice.ConnectionState == ECONNECTION_STATE.ECS_SERVER)
            {
                BtDevice.sendHandshakeSendBroadcast(byDataToSend, false);
            }
        }
        // Handshake Ends

        public static string GenerateDeviceId(bool isServer)
        {
            // Takes the first six characters of a lowercased GUID and adds a role prefix, giving
            // for example "C^3f9a0b" for a client or "S^3f9a0b" for a server.
            string guidAsString = Guid.NewGuid().ToString().ToLower().Substring(0, 6);
            string newSideTag = isServer ? ("S^" + guidAsString) : ("C^" + guidAsString);
            return newSideTag;
        }

        /// <summary>
        /// The local device acts as a client: it clears the device list and rename history, then
        /// searches for servers.
        /// </summary>
        public void FindServer(byte[] byBroadcastData)
        {
            Debug.Log("BtManager.FindServer");
            string szDeviceId = GenerateDeviceId(false);
            CurrentDevice = new BtDevice(szDeviceId, ECONNECTION_STATE.ECS_CLIENT, byBroadcastData);
            AllDeviceList = new List<NetworkDevice>();
            DeviceIdChangeHistory = new Dictionary<string, string>();
            StartConnection(CurrentDevice.ConnectionState);
        }

        /// <summary>
        /// The local device acts as a server: it clears the same state, then becomes discoverable.
        /// </summary>
        public void FindClient(byte[] byBroadcastData)
        {
            Debug.Log("BtManager.FindClient");
            string szDeviceId = GenerateDeviceId(true);
            CurrentDevice = new BtDevice(szDeviceId, ECONNECTION_STATE.ECS_SERVER, byBroadcastData);
            AllDeviceList = new List<NetworkDevice>();
            DeviceIdChangeHistory = new Dictionary<string, string>();
            StartConnection(CurrentDevice.ConnectionState);
        }

        /// <summary>
        /// A client only asks and waits for the server's DO_DISCONNECT; a server sends
        /// DO_DISCONNECT and removes the peer locally at once.
        /// </summary>
        public void DisconnectSpecific(string szRemoteDevId)
        {
            if (CurrentDevice.ConnectionState == ECONNECTION_STATE.ECS_CLIENT)
            {
                BtDevice.sendHandshakeCommand(szRemoteDevId, ECOMMAND_NAME.ECN_COMMAND_REQUEST_DISCONNECT, BtStreamHelper.GetBytes(szRemoteDevId));
            }
            else
            {
                BtDevice.sendHandshakeCommand(szRemoteDevId, ECOMMAND_NAME.ECN_COMMAND_DO_DISCONNECT, BtStreamHelper.GetBytes(szRemoteDevId));
                OnDisconnected(szRemoteDevId, szRemoteDevId);
            }
        }

        /// <summary>
        /// Drops the platform links and sets ecsInit to disconnected; the device list and history
        /// are left to OnDisconnected.
        /// </summary>
        public void DisconnectAll()
        {
            Debug.Log("[BtManager] DisconnectAll");

            StartConnection(ECONNECTION_STATE.ECS_DISCONNECTED);
        }

        /// <summary>
        /// The last matching entry wins; with no match, Remove(null) removes nothing and null is
        /// returned.
        /// </summary>
        public BtDevice removeDevice(string szDeviceId)
        {
            Debug.Log("BtManager.removeDevice: " + szDeviceId + " ~ Pre remove count " + AllDeviceList.Count);

            BtDevice device = null;
            foreach (BtDevice d in AllDeviceList)
            {
                Debug.Log(string.Format("{0} with {1} equals {2}", d.DeviceId, szDeviceId, d.DeviceId == szDeviceId));
                if (d.DeviceId == szDeviceId)
                    device = d;
            }

            if(AllDeviceList.Remove(device))
                Debug.Log("Removed " + szDeviceId);
            Debug.Log("BtManager.removeDevice: " + szDeviceId + " ~ Post remove count " + AllDeviceList.Count);
            return device;
        }

        /// <summary>
        /// Returns the first device whose id equals szDeviceId, or null when there is none.
        /// </summary>
        public BtDevice getDevice(string szDeviceId)
        {
            foreach (BtDevice device in AllDeviceList)
            {
                if (device.DeviceId.Equals(szDeviceId))
                    return device;
            }
            return null;
        }

        /// <summary>
        /// Returns the existing record for an id rather than adding a duplicate.
        /// </summary>
        public BtDevice createDevice(string szDeviceId)
        {
            Debug.Log("BtManager.createDevice: " + szDeviceId);
            BtDevice device = getDevice(szDeviceId);
            if (!object.ReferenceEquals(device, null))
            {
                return device;
            }
            else
            {
                BtDevice newDevice = new BtDevice();
                newDevice.DeviceId = szDeviceId;
                AllDeviceList.Add(newDevice);
                foreach (BtDevice aDevice in AllDeviceList)
                {
                    Debug.Log("BtManager.createDevice... " + aDevice);
                }
                return newDevice;
            }
        }

        /// <summary>
        /// Overwrites the state and broadcast data even when the record already existed.
        /// </summary>
        public BtDevice createDevice(string szDeviceId, ECONNECTION_STATE ecsState, byte[] byData)
        {
            BtDevice device = createDevice(szDeviceId);
            device.ConnectionState = ecsState;
            device.BroadcastData = byData;
            return device;
        }

        /// <summary>
        /// Accepts the link only while OpenForConnection is set, takes the role from ecsInit,
        /// attaches the data callbacks, records the id and starts the handshake.
        /// </summary>
        void OnConnected(string deviceId, string deviceName)
        {
            Debug.Log("BtManager.OnConnected: " + deviceId + ", " + deviceName + " SingleAndAvailable? " + OpenForConnection);
            if (!OpenForConnection)
                return;

            ecsCurrent = ecsInit;
            BluetoothEventListener.Instance.sendComplete = CommonSent;
            BluetoothEventListener.Instance.onReceiveData = CommonReceive;

            connectedDevices.Add(deviceId);

            // Starts hanshake
            handshakeDeviceConnected(deviceId);
        }

        /// <summary>
        /// Frees every trace of a peer: connectedDevices, the rename history and the device list,
        /// raising the disconnect event only when a device record existed.
        /// </summary>
        void OnDisconnected(string szRemoteDevId, string szDeviceName)
        {
            Debug.Log("BtManager.OnDisconnected: " + szRemoteDevId);

            // lookup
            string newKey = szRemoteDevId;
            // If szRemoteDevId is a history key, TryGetValue succeeds and sets newKey to the
            // mapped id; otherwise newKey keeps szRemoteDevId.
            if(DeviceIdChangeHistory.ContainsKey(szRemoteDevId) && !DeviceIdChangeHistory.TryGetValue(szRemoteDevId, out newKey))
            {
                newKey = szRemoteDevId;
            }
            Debug.Log("BtManager.OnDisconnected going to remove: " + newKey);
            connectedDevices.Remove(newKey);

            // Removes the first history entry whose value is the resolved id.
            string keyForValue = null;
            foreach (var kvp in DeviceIdChangeHistory)
            {
                if (kvp.Value.Equals(newKey))
                {
                    keyForValue = kvp.Key;
                    break;
                }
            }

            if (keyForValue != null)
                DeviceIdChangeHistory.Remove(keyForValue);

            BtDevice device = removeDevice(newKey);

            if (onBtEventDeviceDisconnected != null && device!=null)
            {
                onBtEventDeviceDisconnected(device.DeviceId, device.DeviceAddr);
            }
        }

        /// <summary>
        /// Forwards the sent bytes and drops the device id.
        /// </summary>
        void CommonSent(string deviceId, byte[] byData)
        {
            if (onBtEventDataSent != null)
            {
                onBtEventDataSent(byData);
            }
        }

        /// <summary>
        /// Passes bytes to the dispatcher without inflating them.
        /// </summary>
        void CommonReceiveOriginal(byte[] byData)
        {
            handshakeDataReceived(byData);
        }

        /// <summary>
        /// Expects raw deflate data; a ZlibException drops the packet with a log, and output beyond
        /// readBuffer's 8192 bytes is never read.
        /// </summary>
        void CommonReceive(byte[] compressedBytes)
        {
            using (MemoryStream memoryStream = new MemoryStream(compressedBytes))
            {
                using (DeflateStream stream = new DeflateStream(memoryStream, CompressionMode.Decompress))
                {
                    int readBytes;
                    try
                    {
                        readBytes = BtStreamHelper.ReadAllBytesFromStream(stream, readBuffer);
                    }
                    catch (ZlibException e)
                    {
                        Debug.Log("BtManager.CommonReceive unable to decompress message: " + e.Message);
                        return;
                    }

                    byte[] byBytesFinal = new byte[readBytes];
                    Array.Copy(readBuffer, byBytesFinal, readBytes);

                    handshakeDataReceived(byBytesFinal);
                }
            }
        }

        void StartCentral()
        {
        }

        void StartPeripheral()
        {
        }

        /// <summary>
        /// Sends through MultiplayerManager's PtManager; bCacheUnsent is not passed on.
        /// </summary>
        public void DataBroadcastToAll(byte[] byData, bool bCacheUnsent = true)
        {
            MultiplayerManager.Instance.PtManager.DataBroadcastToAll(byData);
        }

        /// <summary>
        /// Sends through PtManager as well, with the same handling of bCacheUnsent.
        /// </summary>
        public void DataSendToSpecific(string szDeviceId, byte[] byData, bool bCacheUnsent = true)
        {
            MultiplayerManager.Instance.PtManager.DataSendToSpecific(szDeviceId, byData);
        }

        /// <summary>
        /// Starts searching, advertising or disconnecting, and stores the role in ecsInit for
        /// OnConnected to adopt.
        /// </summary>
        void StartConnection(ECONNECTION_STATE ecsConnection)
        {
            Debug.Log("BtManager.StartConnection: " + ecsConnection);
            if (ecsConnection == ECONNECTION_STATE.ECS_CLIENT)
            {
                Bluetooth.Instance.SearchDevice(uuidService);
                ecsInit = ECONNECTION_STATE.ECS_CLIENT;
            }
            else if (ecsConnection == ECONNECTION_STATE.ECS_SERVER)
            {
                Bluetooth.Instance.Discoverable(uuidService);
                ecsInit = ECONNECTION_STATE.ECS_SERVER;
            }
            else
            {
                Bluetooth.Instance.Disconnect();

                ecsInit = ECONNECTION_STATE.ECS_DISCONNECTED;

            }
        }

        #region Debug Methods

        /// <summary>
        /// Searches by value when only szNewDevId is given and by key when only szOldDevId is
        /// given; no match, or any other combination, returns a default pair with null key and
        /// value.
        /// </summary>
        public KeyValuePair<string, string> DebugFindDeviceIdChangeHistory(string szOldDevId, string szNewDevId)
        {
            if (szOldDevId == null && szNewDevId != null)
            {
                // found value
                foreach (var aPair in DeviceIdChangeHistory)
                {
                    KeyValuePair<string, string> srcPairs = aPair;
                    if (srcPairs.Value == szNewDevId)
                    {
                        Debug.Log("BtManager.DebugFindDeviceIdChangeHistory found: " + srcPairs.Key + " => " + srcPairs.Value);
                        return srcPairs;
                    }
                }
            }
            else if (szOldDevId != null && szNewDevId == null)
            {
                // found key
                foreach (var aPair in DeviceIdChangeHistory)
                {
                    KeyValuePair<string, string> srcPairs = aPair;
                    if (srcPairs.Key == szOldDevId)
                    {
                        Debug.Log("BtManager.DebugFindDeviceIdChangeHistory found: " + srcPairs.Key + " => " + srcPairs.Value);
                        return srcPairs;
                    }
                }
            }
            return new KeyValuePair<string, string>();
        }

        /// <summary>
        /// Logs the device list, the connected ids and the rename history in turn.
        /// </summary>
        public void DebugPrintAllDeviceList()
        {
            Debug.Log("BtManager.DebugPrintAllDeviceList: BtDevice");
            int iIndex = 0;
            foreach (BtDevice aDevice in AllDeviceList)
            {
                iIndex++;
                Debug.Log(iIndex + " " + aDevice);
            }
            Debug.Log("BtManager.DebugPrintAllDeviceList: connectedDevice");
            iIndex = 0;
            foreach (string aDevice in connectedDevices)
            {
                iIndex++;
                Debug.Log(iIndex + " " + aDevice);
            }
            iIndex = 0;
            foreach (KeyValuePair<string, string> kvp in DeviceIdChangeHistory)
            {
                iIndex++;
                Debug.Log("BtManager.DebugPrintAllDeviceList: " + kvp.Key + " => " + kvp.Value);
            }
        }

        /// <summary>
        /// Sends the milliseconds since the Unix epoch as UTF-8 text straight to each connected id
        /// through Bluetooth.Send, without handshake framing.
        /// </summary>
        public void DebugSendTime()
        {
            System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            String currentTime = "Current Time: " + (long)(System.DateTime.UtcNow - epochStart).TotalMilliseconds;

            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append(currentTime);

            string szTextToSend = builder.ToString();
            byte[] byDataToSend = BtStreamHelper.GetBytes(szTextToSend);
            Debug.Log("BtManager.OnGUI: " + szTextToSend.Length + " > " + szTextToSend);

            foreach (string szDeviceId in connectedDevices)
            {
                Debug.Log("connected devices: " + szDeviceId);
                Bluetooth.Instance.Send(szDeviceId, byDataToSend, true, false);
            }
        }

        #endregion
    }
}
