/*
 * Builds handshake messages as byte arrays and sends them over Bluetooth, and describes a peer
 * device as text. Every message starts with a one-byte code (0 connect, 1 set device id, 2
 * command, 3 data, 4 broadcast). The code is followed by this device's packed id, taken from
 * BtManager.Instance.CurrentDevice, then message-specific fields and a payload. Each sender fills
 * its buffer with a running index and passes the result to Bluetooth.Instance.Send.
 */
namespace TelreVo.Multiplayer.Photon
{
    using System.Text;
    using TelreVo.Multiplayer.Bluetooth;

    ////////////////////////////////////////////////////////////////////////////////

    public class PtDevice : NetworkDevice
    {
        public PtDevice() { }

        public PtDevice(
            string szDevId,
            BtManager.ECONNECTION_STATE ecsState,
            byte[] byData
        )
        {
            DeviceId = szDevId;
            ConnectionState = ecsState;
            BroadcastData = byData;
        }

        /// <summary>
        /// Produces text such as "PtDevice:&lt;id/addr&gt; (2)", with the connection state cast to
        /// its integer value. When the broadcast payload is non-empty, " = " and its decoded text
        /// are appended.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append("PtDevice:");
            sb.Append("<" + DeviceId);
            sb.Append("/" + DeviceAddr + ">");
            sb.Append(" (" + (int)ConnectionState + ")");
            if (BroadcastData != null && BroadcastData.Length > 0)
                sb.Append(" = " + BtStreamHelper.GetString(BroadcastData));

            return sb.ToString();
        }

        /// <summary>
        /// Layout is code 0, own packed id, remote packed id, one state byte, then the current
        /// device's broadcast payload. For example, packed ids of 5 and 6 bytes and a 3-byte
        /// payload give 1+5+6+1+3 = 16 bytes.
        /// </summary>
        public static void sendHandshakeDevConn(string szRemoteDevId)
        {
            byte byHSCode = 0;
            byte[] szMyDevId = BtStreamHelper.PackString(BtManager.Instance.CurrentDevice.DeviceId);
            byte[] szRemDevId = BtStreamHelper.PackString(szRemoteDevId);
            byte byState = (byte)BtManager.Instance.CurrentDevice.ConnectionState;
            // BroadcastData must not be null here, because its Length sizes the buffer below.
            byte[] byData = BtManager.Instance.CurrentDevice.BroadcastData;

            // The length is the exact sum of the fields, so each BlockCopy lands inside the array
            // and the buffer ends with no spare bytes.
            int iDataLen = 1 + szMyDevId.Length + szRemDevId.Length + 1 + byData.Length;
            int iIdx = 0;

            var byBuffer = new byte[iDataLen];
            byBuffer[iIdx] = byHSCode;
            iIdx++;
            System.Buffer.BlockCopy(szMyDevId, 0, byBuffer, iIdx, szMyDevId.Length);
            iIdx += szMyDevId.Length;
            System.Buffer.BlockCopy(szRemDevId, 0, byBuffer, iIdx, szRemDevId.Length);
            iIdx += szRemDevId.Length;
            byBuffer[iIdx] = byState;
            iIdx++;
            System.Buffer.BlockCopy(byData, 0, byBuffer, iIdx, byData.Length);

            Bluetooth.Instance.Send(szRemoteDevId, byBuffer, true, true);
        }

        /// <summary>
        /// Code 1 followed by own id, the new remote id and this device's id as the remote knows
        /// it. The header is built once, and each connected device gets its own copy with its
        /// packed id appended as a final field.
        /// </summary>
        public static void sendHandshakeSetDeviceid(string szRemoteNewId, string szMyRemoteId)
        {
            byte byHSCode = 1;
            byte[] szMyDevId = BtStreamHelper.PackString(BtManager.Instance.CurrentDevice.DeviceId);
            byte[] szRemNewId = BtStreamHelper.PackString(szRemoteNewId);
            byte[] szMyRemId = BtStreamHelper.PackString(szMyRemoteId);

            int iLen = 1 + szMyDevId.Length + szRemNewId.Length + szMyRemId.Length;

            var byBuffer = new byte[iLen];
            int iIdx = 0;
            byBuffer[iIdx] = byHSCode;
            iIdx++;
            BtStreamHelper.WriteBytes(ref byBuffer, ref iIdx, szMyDevId);
            BtStreamHelper.WriteBytes(ref byBuffer, ref iIdx, szRemNewId);
            BtStreamHelper.WriteBytes(ref byBuffer, ref iIdx, szMyRemId);

            foreach (string szConnectedDevId in BtManager.Instance.ConnectedDevices)
            {
                byte[] szToId = BtStreamHelper.PackString(szConnectedDevId);
                // The header buffer is reused for each device, so every recipient gets the same
                // header with a different trailing target id.
                byte[] byNewBuffer = BtStreamHelper.AppendBytes(byBuffer, szToId);
                Bluetooth.Instance.Send(szConnectedDevId, byNewBuffer, true, true);
            }
        }

        /// <summary>
        /// Code 1 is absent here; code 3 carries own id, target id and the raw payload. The
        /// caller's bCacheUnsent flag is forwarded instead of the fixed true used by the other
        /// senders.
        /// </summary>
        public static void sendHandshakeSendData(string szRemoteDevId, byte[] byData, bool bCacheUnsent)
        {
            byte byHSCode = 3;
            byte[] szMyDevId = BtStreamHelper.PackString(BtManager.Instance.CurrentDevice.DeviceId);
            byte[] szRemDevId = BtStreamHelper.PackString(szRemoteDevId);

            int iDataLen = 1 + szMyDevId.Length + szRemDevId.Length + byData.Length;
            int iIdx = 0;

            var byBuffer = new byte[iDataLen];
            byBuffer[iIdx] = byHSCode;
            iIdx++;
            BtStreamHelper.WriteBytes(ref byBuffer, ref iIdx, szMyDevId);
            BtStreamHelper.WriteBytes(ref byBuffer, ref iIdx, szRemDevId);
            BtStreamHelper.WriteBytes(ref byBuffer, ref iIdx, byData);

            Bluetooth.Instance.Send(szRemoteDevId, byBuffer, true, bCacheUnsent);
        }

        /// <summary>
        /// Code 4 carries no recipient id, so one identical buffer goes to every device in
        /// AllDeviceList. Each element is cast to PtDevice by the foreach, so any other element
        /// type throws InvalidCastException.
        /// </summary>
        public static void sendHandshakeSendBroadcast(byte[] byData, bool bCacheUnsent)
        {
            byte byHSCode = 4;
            byte[] szMyDevId = BtStreamHelper.PackString(BtManager.Instance.CurrentDevice.DeviceId);

            int iDataLen = 1 + szMyDevId.Length + byData.Length;
            int iIdx = 0;

            var byBuffer = new byte[iDataLen];
            byBuffer[iIdx] = byHSCode;
            iIdx++;
            BtStreamHelper.WriteBytes(ref byBuffer, ref iIdx, szMyDevId);
            BtStreamHelper.WriteBytes(ref byBuffer, ref iIdx, byData);

            foreach (PtDevice Device in BtManager.Instance.AllDeviceList)
            {
                Bluetooth.Instance.Send(
                        Device.DeviceId, byBuffer, true, bCacheUnsent);
            }
        }

        /// <summary>
        /// Code 2 has own id, remote id, one command byte from the enum, then the payload. The ids
        /// are written with WriteString, and their space is counted from the strings' character
        /// lengths rather than packed lengths.
        /// </summary>
        public static void sendHandshakeCommand(string szRemoteDevId, BtManager.ECOMMAND_NAME ecnCommand, byte[] byData)
        {
            byte byHSCode = 2;
            byte byCommand = (byte)ecnCommand;
            int iRemDevIdLen = szRemoteDevId.Length;
            int iMyDevIdLen = BtManager.Instance.CurrentDevice.DeviceId.Length;

            int iDataLen = 1 + iMyDevIdLen + iRemDevIdLen + 1 + byData.Length;
            int iIdx = 0;

            var byBuffer = new byte[iDataLen];
            byBuffer[0] = byHSCode;
            iIdx++;
            BtStreamHelper.WriteString(ref byBuffer, ref iIdx, BtManager.Instance.CurrentDevice.DeviceId);
            BtStreamHelper.WriteString(ref byBuffer, ref iIdx, szRemoteDevId);
            byBuffer[iIdx] = byCommand;
            iIdx++;
            BtStreamHelper.WriteBytes(ref byBuffer, ref iIdx, byData);

            Bluetooth.Instance.Send(szRemoteDevId, byBuffer, true, true);
        }
    }
}
