/*
 * On a Photon disconnect, loads the title unless isSelfDisconnect is set, then clears that flag.
 */
using UnityEngine;

//Photonの切断　自分から抜けたのでなければタイトルへ戻る
public class PhotonConnectionManager : MonoBehaviour
{
    public bool isSelfDisconnect;

    void OnDisconnectedFromPhoton()
    {
        if (!isSelfDisconnect)
        {
            FindObjectOfType<LoadingScene>().LoadTitleScene();
        }
        isSelfDisconnect = false;
    }
}
