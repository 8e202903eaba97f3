// Photon PUN classic の PhotonPlayer の代役: 部屋の参加者ひとり
public class PhotonPlayer
{
    public int ID { get; internal set; }
    public string NickName;

    public PhotonPlayer(int actorID, string name) { ID = actorID; NickName = name; }
}
