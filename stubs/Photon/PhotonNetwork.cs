// Photon PUN classic の PhotonNetwork の代役: サーバーも部屋もこのプロセスの中にあり、接続されるまではオフライン
// ホスト側 (テスト・例) の入口: ConnectUsingSettings → JoinOrCreateRoom で部屋を作って入り (自分がマスター)、
// AddRemotePlayer / RemoveRemotePlayer で他の参加者を出し入れし、PhotonView.RpcFrom で他の参加者からの RPC を届ける。
//   PhotonNetwork.ConnectUsingSettings("1");
//   PhotonNetwork.JoinOrCreateRoom("room", new RoomOptions { CustomRoomProperties = new Hashtable { { "Tenpo_Value", 60 } } }, TypedLobby.Default);
//   PhotonPlayer guest = PhotonNetwork.AddRemotePlayer("guest");   // OnPhotonPlayerConnected(guest)
//   view.RpcFrom(guest, "PunRPC_RecivePinChange");                 // guest が送った RPC
//   PhotonNetwork.Disconnect();                                    // オフラインに戻る (テストの間の後始末)
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

public static class PhotonNetwork
{
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    static int lastActorID;

    public static bool connected { get; private set; }
    public static bool isMessageQueueRunning = true;
    public static PhotonPlayer player { get; } = new PhotonPlayer(-1, "");
    static PhotonPlayer masterClient;
    public static Room room { get; private set; }
    public static bool inRoom => room != null;
    public static bool isMasterClient => inRoom && masterClient == player;
    public static PhotonPlayer[] playerList => players.ToArray();
    /// <summary>
    /// Counts milliseconds on this process's own stopwatch, started when the class initializes. In
    /// PUN the value comes from the server's clock.
    /// </summary>
    public static int ServerTimestamp => (int)clock.ElapsedMilliseconds;
    public static double time => ServerTimestamp / 1000.0;

    /// <summary>
    /// Connects at once, ignores gameVersion, and sends OnConnectedToMaster before returning. PUN
    /// connects asynchronously and calls back later.
    /// </summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        connected = true;
        SendMonoMessage("OnConnectedToMaster");
        return true;
    }

    // このプロセスの部屋はひとつ: 作った人が最初の参加者でマスター
    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!connected || inRoom) return false;
        room = new Room(roomName, roomOptions);
        player.ID = ++lastActorID;
        players.Add(player);
        masterClient = player;
        SendMonoMessage("OnJoinedRoom");
        return true;
    }

    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (!inRoom) return false;
        room = null;
        masterClient = null;
        players.Clear();
        player.ID = -1;
        SendMonoMessage("OnLeftRoom");
        return true;
    }

    public static void Disconnect()
    {
        if (!connected) return;
        LeaveRoom();
        connected = false;
        SendMonoMessage("OnDisconnectedFromPhoton");
    }

    // サーバー側マスター管理 (PUN の既定) と同じく、部屋の誰からでも切り替えられる
    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        if (!players.Contains(masterClientPlayer)) return false;
        masterClient = masterClientPlayer;
        SendMonoMessage("OnMasterClientSwitched", masterClientPlayer);
        return true;
    }

    // ホスト側: 他の参加者が部屋に入る
    public static PhotonPlayer AddRemotePlayer(string nickName)
    {
        var p = new PhotonPlayer(++lastActorID, nickName);
        players.Add(p);
        SendMonoMessage("OnPhotonPlayerConnected", p);
        return p;
    }

    // ホスト側: 他の参加者が部屋を出る (マスターだったら残りで ID の一番小さい人がマスターになる)
    public static void RemoveRemotePlayer(PhotonPlayer otherPlayer)
    {
        players.Remove(otherPlayer);
        SendMonoMessage("OnPhotonPlayerDisconnected", otherPlayer);
        if (masterClient == otherPlayer) SetMasterClient(players.OrderBy(p => p.ID).First());
    }

    // PUN と同じく、シーンの全 MonoBehaviour の同名メソッドを呼ぶ (SendMessage 相当)
    internal static void SendMonoMessage(string methodName, params object[] parameters)
    {
        foreach (var mb in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
            mb.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == parameters.Length)?.Invoke(mb, parameters);
    }
}
