// Photon PUN classic の Room / RoomOptions / TypedLobby の代役
using ExitGames.Client.Photon;

public class Room
{
    public readonly string name;
    public Hashtable CustomProperties { get; }
    public Hashtable customProperties => CustomProperties;

    internal Room(string roomName, RoomOptions options) { name = roomName; CustomProperties = options?.CustomRoomProperties ?? new Hashtable(); }

    // 部屋のプロパティを更新し、全員に OnPhotonCustomRoomPropertiesChanged を送る
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        // Applied and announced at once here, with no server round trip as in PUN.
        if (propertiesToSet != CustomProperties) foreach (var p in propertiesToSet) CustomProperties[p.Key] = p.Value;
        PhotonNetwork.SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", propertiesToSet);
    }
}

public class RoomOptions
{
    public Hashtable CustomRoomProperties;
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}
