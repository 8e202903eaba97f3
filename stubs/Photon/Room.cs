// Photon PUN classic の RoomInfo / Room / RoomOptions / TypedLobby の代役
using ExitGames.Client.Photon;

public class RoomInfo
{
    public string Name { get; protected set; }
    public string name => Name;
    public Hashtable CustomProperties { get; protected set; }
    public Hashtable customProperties => CustomProperties;
    public byte MaxPlayers { get; protected set; }
    public int PlayerCount => PhotonNetwork.playerList.Length;
}

public class Room : RoomInfo
{
    internal Room(string roomName, RoomOptions options)
    {
        Name = roomName;
        MaxPlayers = options?.MaxPlayers ?? 0;
        CustomProperties = options?.CustomRoomProperties ?? new Hashtable();
    }

    // 部屋のプロパティを更新し、全員に OnPhotonCustomRoomPropertiesChanged を送る
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet != CustomProperties) foreach (var p in propertiesToSet) CustomProperties[p.Key] = p.Value;
        PhotonNetwork.SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", propertiesToSet);
    }
}

public class RoomOptions
{
    public byte MaxPlayers;
    public Hashtable CustomRoomProperties;
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}
