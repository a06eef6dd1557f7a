/*
 * Describes a Bluetooth peer (id, address, connection state and broadcast bytes) and builds the
 * binary handshake messages that are exchanged between peers. Every message starts with one type
 * byte: 0 announces a connection, 1 announces a device id change, 2 carries a command, 3 carries
 * data for one peer and 4 carries data for all known devices. After that byte comes the sender's
 * id taken from BtManager.Instance.CurrentDevice, then type-specific fields. The finished messages
 * are passed to Bluetooth.Instance.Send, so BtManager must already hold a current device before
 * any sender is called.
 */
using System.Text;

namespace TelreVo.Multiplayer.Bluetooth
{
    /// <summary>
    /// Adds Bluetooth construction, a debug text form and static message builders on top of the
    /// shared NetworkDevice fields.
    /// </summary>
    public class BtDevice : NetworkDevice
    {
        #region BtDevice

        public BtDevice()
            : base()
        {
        }

        /// <summary>
        /// Sets only the id, state and broadcast bytes; DeviceAddr keeps whatever NetworkDevice
        /// gives it by default.
        /// </summary>
        public BtDevice(string szDevId, BtManager.ECONNECTION_STATE ecsState, byte[] byData)
        {
            DeviceId = szDevId;
            ConnectionState = ecsState;
            BroadcastData = byData;
        }

        /// <summary>
        /// Produces "BtDevice:&lt;id/addr&gt; (state)" with the state as its integer value, e.g. id
        /// "A", address "B", state value 2 gives "BtDevice:&lt;A/B&gt; (2)".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sbDeviceInfo = new StringBuilder();
            sbDeviceInfo.Append("BtDevice:");
            sbDeviceInfo.Append("<" + DeviceId);
            sbDeviceInfo.Append("/" + DeviceAddr + ">");
            sbDeviceInfo.Append(" (" + (int)ConnectionState + ")");
            // Decoded broadcast text is appended as " = text" only when there is at least one
            // byte, so a null or empty array leaves the short form.
            if (BroadcastData != null && BroadcastData.Length > 0)
            {
                sbDeviceInfo.Append(" = " + BtStreamHelper.GetString(BroadcastData));
            }
            return sbDeviceInfo.ToString();
        }
        #endregion

        #region Handshake

        /// <summary>
        /// Type 0 message layout: type byte, packed own id, packed remote id, own connection state
        /// as one byte, then the raw broadcast bytes to the end of the message.
        /// </summary>
        public static void sendHandshakeDevConn(string szRemoteDevId)
        {
            //Build message
            byte byMsg_Version = (byte)0;
            byte[] byDevId = BtStreamHelper.PackString(BtManager.Instance.CurrentDevice.DeviceId);
            byte[] bySentToId = BtStreamHelper.PackString(szRemoteDevId);
            byte byConState = (byte)BtManager.Instance.CurrentDevice.ConnectionState;
            byte[] byBroadcastData = BtManager.Instance.CurrentDevice.BroadcastData;
            // Lengths of the packed ids are used, not the string lengths; e.g. packed ids of 5 and
            // 5 bytes with 10 broadcast bytes give 1 + 5 + 5 + 1 + 10 = 22.
            int intTotalLength = 1 + byDevId.Length + bySentToId.Length + 1 + byBroadcastData.Length;

            int intPos = 0;
            //1. put version id
            byte[] byMessage = new byte[intTotalLength];
            byMessage[intPos] = byMsg_Version;
            intPos++;
            //2. put my device id
            System.Buffer.BlockCopy(byDevId, 0, byMessage, intPos, byDevId.Length);
            intPos += byDevId.Length;
            //3. put remote id
            System.Buffer.BlockCopy(bySentToId, 0, byMessage, intPos, bySentToId.Length);
            intPos += bySentToId.Length;
            //4. put connection state
            byMessage[intPos] = byConState;
            intPos++;
            //5. put broadcast data
            System.Buffer.BlockCopy(byBroadcastData, 0, byMessage, intPos, byBroadcastData.Length);

            // Sent only to the peer being connected, with both flags set to true.
            Bluetooth.Instance.Send(szRemoteDevId, byMessage, true, true);
        }

        /// <summary>
        /// Type 1 message: type byte, packed own id, packed new id, packed previous id; the same
        /// body is sent to every connected device with that device's packed id added at the end.
        /// </summary>
        public static void sendHandshakeSetDeviceid(string szRemoteNewId, string szMyRemoteId)
        {
            //Build message
            byte byMsg_Version = (byte)1;
            byte[] byDevId = BtStreamHelper.PackString(BtManager.Instance.CurrentDevice.DeviceId);
            byte[] byRemoteNewId = BtStreamHelper.PackString(szRemoteNewId);
            byte[] byRemoteMyId = BtStreamHelper.PackString(szMyRemoteId);

            int intLength = 1 + byDevId.Length + byRemoteNewId.Length + byRemoteMyId.Length;
            byte[] byMessage = new byte[intLength];

            int intPos = 0;
            //1. put version id
            byMessage[intPos] = byMsg_Version;
            intPos++;
            //2. put my device id
            BtStreamHelper.WriteBytes(ref byMessage, ref intPos, byDevId);
            //3. put my remote new id
            BtStreamHelper.WriteBytes(ref byMessage, ref intPos, byRemoteNewId);
            //4. put my remote id
            BtStreamHelper.WriteBytes(ref byMessage, ref intPos, byRemoteMyId);

            //Send it to all connected peers
            foreach (string szDevId in BtManager.Instance.ConnectedDevices)
            {
                // Built per peer, so each recipient gets the shared body followed by its own id.
                byte[] byByteDevId = BtStreamHelper.PackString(szDevId);
                byte[] byData = BtStreamHelper.AppendBytes(byMessage, byByteDevId);
                Bluetooth.Instance.Send(szDevId, byData, true, true);
            }
        }

        /// <summary>
        /// Type 3 message: type byte, packed own id, packed recipient id, then the payload; the
        /// caller's bCacheUnsent is passed through to Send unchanged.
        /// </summary>
        public static void sendHandshakeSendData(string szRemoteDevId, byte[] byData, bool bCacheUnsent)
        {
            //Build message
            byte byMsg_Version = (byte)3;
            byte[] byMyDevId = BtStreamHelper.PackString(BtManager.Instance.CurrentDevice.DeviceId);
            byte[] byRemoteDevId = BtStreamHelper.PackString(szRemoteDevId);

            int intPos = 0;
            int intLength = 1 + byMyDevId.Length + byRemoteDevId.Length + byData.Length;

            byte[] byMessage = new byte[intLength];
            //1. put Message type
            byMessage[intPos] = byMsg_Version;
            intPos++;
            //2. put my device id
            BtStreamHelper.WriteBytes(ref byMessage, ref intPos, byMyDevId);
            //3. put sent to device id
            BtStreamHelper.WriteBytes(ref byMessage, ref intPos, byRemoteDevId);
            //4. put data
            BtStreamHelper.WriteBytes(ref byMessage, ref intPos, byData);

            Bluetooth.Instance.Send(szRemoteDevId, byMessage, true, bCacheUnsent);
        }

        /// <summary>
        /// Type 4 message: type byte, packed own id, then the payload, with no recipient id, so one
        /// byte array serves every device.
        /// </summary>
        public static void sendHandshakeSendBroadcast(byte[] byData, bool bCacheUnsent)
        {
            //Build message
            byte byMsg_Version = (byte)4;
            byte[] byMyDevId = BtStreamHelper.PackString(BtManager.Instance.CurrentDevice.DeviceId);

            int intPos = 0;
            int intLength = 1 + byMyDevId.Length + byData.Length;

            byte[] byMessage = new byte[intLength];
            //1. put version id
            byMessage[intPos] = byMsg_Version;
            intPos++;
            //2. put my device id
            BtStreamHelper.WriteBytes(ref byMessage, ref intPos, byMyDevId);
            //3. put data
            BtStreamHelper.WriteBytes(ref byMessage, ref intPos, byData);

            // Goes over AllDeviceList rather than ConnectedDevices, sending the identical message
            // to each listed device id.
            foreach (BtDevice bluetoothDevice in BtManager.Instance.AllDeviceList)
            {
                Bluetooth.Instance.Send(bluetoothDevice.DeviceId, byMessage, true, bCacheUnsent);
            }
        }

        /// <summary>
        /// Type 2 message: type byte, own id, recipient id, the command enum as one byte, then the
        /// payload; the ids are written with WriteString instead of being packed first.
        /// </summary>
        public static void sendHandshakeCommand(string szRemoteDevId, BtManager.ECOMMAND_NAME ecnCommand, byte[] byData)
        {
            //Build message
            byte byMsg_Version = (byte)2;
            byte byCmdName = (byte)ecnCommand;

            int intPos = 0;
            // Sized from the two ids' character counts plus one byte for the type, one for the
            // command and the payload length; e.g. ids of 4 and 6 characters with 3 data bytes
            // give 1 + 4 + 6 + 1 + 3 = 15.
            int intLength = 1 + BtManager.Instance.CurrentDevice.DeviceId.Length + szRemoteDevId.Length + 1 + byData.Length;

            byte[] byMessage = new byte[intLength];
            //1. put version id
            byMessage[intPos] = byMsg_Version;
            intPos++;
            //2. put my device id
            BtStreamHelper.WriteString(ref byMessage, ref intPos, BtManager.Instance.CurrentDevice.DeviceId);
            //3. put sent to device id
            BtStreamHelper.WriteString(ref byMessage, ref intPos, szRemoteDevId);
            //4. put command name
            byMessage[intPos] = byCmdName;
            intPos++;
            //5. put data
            BtStreamHelper.WriteBytes(ref byMessage, ref intPos, byData);

            Bluetooth.Instance.Send(szRemoteDevId, byMessage, true, true);
        }

        #endregion
    }
}
