namespace TelreVo.Multiplayer.Photon
{
    using System;
    using UnityEngine;
    using ExitGames.Client.Photon;
    using ExitGames.Client.Photon.LoadBalancing;
    using TelreVo.Multiplayer.Bluetooth;

    ////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// The multiplayer room over Photon. The host makes a room named after its device id, a guest
    /// joins the room named in the host's nearby broadcast, and the players' names are their device
    /// ids, so messages go to one device (specific) or to all the others (broadcast) by device id.
    /// A guest asks the host to join (EMP_LOBBY_REQUEST_JOIN); the host takes its device and
    /// answers to all (EMP_LOBBY_PLAYER_JOINED), which makes the guest take the host's device and open its
    /// lobby; the host then sends the lobby's players' details (EMB_LOBBY_PLAYER_DETAIL).
    /// </summary>
    public class PtManager : LoadBalancingClient
    {
        private const byte EventSpecific = 1;
        private const byte EventBroadcast = 2;

        public static PtManager Instance { get; private set; }

        public Action<string, string> onPtEventDeviceConnected { get; set; }
        public Action<string, string> onPtEventDeviceDisconnected { get; set; }
        public Action<byte[]> onPtEventDataReceived { get; set; }
        public Action<int, int> onPtEventAndroidDiscoverability { get; set; }
        public Action<string, byte[]> onPtEventReceivedSpecific { get; set; }
        public Action<string, byte[]> onPtEventReceivedBroadcast { get; set; }

        public PtManager()
        {
            Instance = this;
        }

        public void Start()
        {
            Connect();
        }

        public void Stop()
        {
            Disconnect();
        }

        public void Update()
        {
            Service();
        }

        /// <summary>
        /// byNearbyData is the host's nearby broadcast: version, player id, then the host's device
        /// id, which names the room.
        /// </summary>
        public void CreateOrJoinRoom(bool isServer, byte[] byNearbyData)
        {
            int iOffset = 0;
            BtStreamHelper.ReadInt(byNearbyData, ref iOffset);
            BtStreamHelper.ReadString(byNearbyData, ref iOffset);
            string szRoomName = BtStreamHelper.ReadString(byNearbyData, ref iOffset);

            NetworkPlayer me = MultiplayerManager.Instance.CurrentPlayer;
            Connect();
            LocalPlayer.NickName = me.PlayerId;

            if (isServer)
            {
                // The host is confirmed in its own room; the guests are when it takes them.
                if (!OpCreateRoom(szRoomName, MultiplayerManager.Instance.MaximumPeers))
                    Debug.Log("PtManager.CreateOrJoinRoom: unable to create room " + szRoomName);
                else
                    me.ConfirmPlayer();
                return;
            }

            if (!OpJoinRoom(szRoomName))
            {
                Debug.Log("PtManager.CreateOrJoinRoom: unable to join room " + szRoomName);
                return;
            }

            byte[] byMyId = BtStreamHelper.PackString(me.PlayerId);
            byte[] byData = me.Device != null && me.Device.BroadcastData != null ? me.Device.BroadcastData : new byte[0];
            byte[] byMessage = new byte[1 + byMyId.Length + byData.Length];
            int iIndex = 0;
            byMessage[iIndex++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMP_LOBBY_REQUEST_JOIN;
            BtStreamHelper.WriteBytes(ref byMessage, ref iIndex, byMyId);
            BtStreamHelper.WriteBytes(ref byMessage, ref iIndex, byData);
            DataSendToSpecific(szRoomName, byMessage);
        }

        public void DataSendToSpecific(string szDeviceId, byte[] byData)
        {
            if (CurrentRoom == null)
                return;

            foreach (Player player in CurrentRoom.Players.Values)
            {
                // The host's messages to the server (itself) go nowhere: each sender handles them at once, beside the send.
                if (player.NickName == szDeviceId)
                {
                    if (player != LocalPlayer)
                        OpRaiseEvent(EventSpecific, byData, true, new int[] { player.ID });
                    return;
                }
            }
            Debug.Log("PtManager.DataSendToSpecific: no player " + szDeviceId + " in the room");
        }

        public void DataBroadcastToAll(byte[] byData)
        {
            OpRaiseEvent(EventBroadcast, byData, true, null);
        }

        /// <summary>
        /// Host side: the guest's packed device id and broadcast data follow the message byte.
        /// </summary>
        public void receivePhotonLobbyRequestJoin(string szSenderId, byte[] byData)
        {
            int iOffset = 1;
            string szGuestId = BtStreamHelper.ReadString(byData, ref iOffset);
            byte[] byBroadcast = BtStreamHelper.ReadBytes(byData, ref iOffset, byData.Length - iOffset);

            BtManager.Instance.createDevice(szGuestId, BtManager.ECONNECTION_STATE.ECS_CLIENT, byBroadcast);
            if (onPtEventDeviceConnected != null)
                onPtEventDeviceConnected(szGuestId, szGuestId);

            NetworkPlayer me = MultiplayerManager.Instance.CurrentPlayer;
            // The guest takes the next place in the host's lobby: its details go to all (and to the host
            // itself, as a leave does), then those of the players already there (the host's own index too), before the answer that opens
            // the guest's lobby.
            MultiplayerManager manager = MultiplayerManager.Instance;
            NetworkPlayer guest = manager.getNetworkPlayerByDeviceId(szGuestId, manager.ConnectedPeers);
            int iCount = manager.LobbyPlayers.Count + 1;
            guest.ConfirmPlayer();
            guest.CurrentGameState = NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_LOBBY;
            manager.receiveBroadLobbyLobbyPlayerDetail(me.PlayerId, me.sendBroadLobbyLobbyPlayerDetail(iCount - 1, iCount, guest));
            for (int i = 0; i < iCount - 1; i++)
                manager.receiveBroadLobbyLobbyPlayerDetail(me.PlayerId, me.sendBroadLobbyLobbyPlayerDetail(i, iCount, manager.LobbyPlayers[i]));

            byte[] byGuestId = BtStreamHelper.PackString(szGuestId);
            byte[] byMine = me.Device != null && me.Device.BroadcastData != null ? me.Device.BroadcastData : new byte[0];
            byte[] byMessage = new byte[1 + byGuestId.Length + byMine.Length];
            int iIndex = 0;
            byMessage[iIndex++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMP_LOBBY_PLAYER_JOINED;
            BtStreamHelper.WriteBytes(ref byMessage, ref iIndex, byGuestId);
            BtStreamHelper.WriteBytes(ref byMessage, ref iIndex, byMine);
            DataBroadcastToAll(byMessage);
        }

        /// <summary>
        /// Guest side: only the guest that the host took connects to the host's device.
        /// </summary>
        public void receivePhotonLobbyPlayerJoined(string szSenderId, byte[] byData)
        {
            int iOffset = 1;
            string szGuestId = BtStreamHelper.ReadString(byData, ref iOffset);
            if (szGuestId != MultiplayerManager.Instance.CurrentPlayer.PlayerId)
                return;

            byte[] byBroadcast = BtStreamHelper.ReadBytes(byData, ref iOffset, byData.Length - iOffset);
            BtManager.Instance.createDevice(szSenderId, BtManager.ECONNECTION_STATE.ECS_SERVER, byBroadcast);
            if (onPtEventDeviceConnected != null)
                onPtEventDeviceConnected(szSenderId, szSenderId);

            // In the host's room: the guest's lobby opens on the host's stage.
            MultiplayerManager manager = MultiplayerManager.Instance;
            NetworkPlayer host = manager.getNetworkPlayerByDeviceId(szSenderId, manager.ConnectedPeers);
            if (manager.onPlayerJoined != null && host != null)
                manager.onPlayerJoined(manager.CurrentPlayer, host.PlayerDto.Class);
        }

        public void DebugPrintAllPlayersInRoom()
        {
            if (CurrentRoom == null)
            {
                Debug.Log("PtManager.DebugPrintAllPlayersInRoom: not in a room");
                return;
            }
            foreach (Player player in CurrentRoom.Players.Values)
                Debug.Log("PtManager.DebugPrintAllPlayersInRoom: " + CurrentRoom.Name + " " + player);
        }

        protected override Player CreatePlayer(string actorName, int actorNumber, bool isLocal, Hashtable actorProperties)
        {
            return MultiplayerManager.Instance.CreatePlayer(actorName, actorNumber, isLocal, actorProperties);
        }

        public override void OnEvent(EventData photonEvent)
        {
            Player sender;
            if (!CurrentRoom.Players.TryGetValue(photonEvent.Sender, out sender))
                return;

            switch (photonEvent.Code)
            {
            case JoinEventCode:
                break;
            case LeaveEventCode:
                if (onPtEventDeviceDisconnected != null)
                    onPtEventDeviceDisconnected(sender.NickName, sender.NickName);
                break;
            case EventSpecific:
            case EventBroadcast:
                byte[] byData = (byte[])photonEvent.CustomData;
                if (onPtEventDataReceived != null)
                    onPtEventDataReceived(byData);
                if (photonEvent.Code == EventSpecific && onPtEventReceivedSpecific != null)
                    onPtEventReceivedSpecific(sender.NickName, byData);
                else if (photonEvent.Code == EventBroadcast && onPtEventReceivedBroadcast != null)
                    onPtEventReceivedBroadcast(sender.NickName, byData);
                break;
            }
        }
    }
}
