// Photon PUN classic の PhotonPlayer の代役: 部屋の参加者ひとり
using ExitGames.Client.Photon;

public class PhotonPlayer
{
    public readonly bool IsLocal;
    public int ID { get; internal set; }
    public string NickName;
    public Hashtable CustomProperties = new Hashtable();

    public PhotonPlayer(bool isLocal, int actorID, string name) { IsLocal = isLocal; ID = actorID; NickName = name; }

    public bool IsMasterClient => PhotonNetwork.masterClient == this;

    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet != CustomProperties) foreach (var p in propertiesToSet) CustomProperties[p.Key] = p.Value;
        PhotonNetwork.SendMonoMessage("OnPhotonPlayerPropertiesChanged", new object[] { new object[] { this, propertiesToSet } });
    }
}
