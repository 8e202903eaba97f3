/*
 * Keeps the online VibeMan scene's TextMeshPro player list current as players join and leave. Card
 * commands are forwarded by RPC to the master client, and only there are they written to the
 * serial port. After a card finishes, the coroutine checks whether any latch card is still running
 * before the other cards are enabled again.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

//オンライン(VibeMan)シーンの状態　カードの命令はマスターへ送り、マスターがバイブマンへ書き込む
public class VibeManStates : MonoBehaviour
{
    public static bool VibeManSceneOnline_TimerFlag = false;
    public bool RatchButtonIS_Playing { get; private set; }
    //カードを押してよいか: 部屋にいれば命令はマスターへ届く (ゲストもマスターも送る。ミックスカードと同じ)
    public bool master_is_me { get { return PhotonNetwork.inRoom; } }

    public TextMeshProUGUI playerlist_tmp; //ルームにいるプレイヤーの名前

    private void Start()
    {
        PlayerListUpdate();
    }

    /// <summary>
    /// PUN calls these methods by name on MonoBehaviours when a player joins or leaves the room.
    /// </summary>
    void OnPhotonPlayerConnected(PhotonPlayer otherPlayer) { PlayerListUpdate(); }
    void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { PlayerListUpdate(); }

    public void PlayerListUpdate()
    {
        playerlist_tmp.text = string.Join("\n", PhotonNetwork.playerList.Select(p => p.NickName).ToArray());
    }

    //マスターへ送信
    public void PunRPC_VibeWrite_Send(string message, string name, string work, string value, string address, string time)
    {
        // PhotonTargets.MasterClient sends the call to the master client, so a guest's command
        // reaches the serial port only through the master.
        GetComponent<PhotonView>().RPC("PunRPC_VibeWrite", PhotonTargets.MasterClient, message, name, work, value, address, time);
    }

    //マスターがシリアルに送る
    [PunRPC]
    public void PunRPC_VibeWrite(string message, string name, string work, string value, string address, string time)
    {
        Debug.Log(time + " " + name + " No." + address + " " + work + " " + value);
        // Every receiver logs the command, but only the master client passes it to SerialManager.
        if (PhotonNetwork.isMasterClient)
        {
            SerialManager.Write(message);
        }
    }

    //ラッチ動作中のカードがあるか確認し、なければ他のカードを触れるように戻す
    public IEnumerator CheckRachButtonIsPlaying(GameObject use_obj)
    {
        var OPPS = FindObjectOfType<OnlinePortPanelStates>();
        // The assistant image stays visible while a latch card runs and is hidden only once no
        // card is latching.
        OPPS.userassistant_image.enabled = true;
        bool which = false;
        foreach (var obj in OPPS.panel_objs)
        {
            var oppm = obj.GetComponent<OnlinePortPanel_Manager>();
            // A panel without OnlinePortPanel_Manager is read through its
            // Mix_LocalPortPanel_Manager instead.
            if (oppm ? oppm.RatchButtonIS_Playing : obj.GetComponent<Mix_LocalPortPanel_Manager>().RatchButtonIS_Playing)
            {
                which = true;
                break;
            }
        }
        RatchButtonIS_Playing = which;
        Debug.Log("RatchButtonIS_Playing:" + RatchButtonIS_Playing.ToString());
        // The other cards are enabled again one frame after RatchButtonIS_Playing has been
        // updated.
        yield return null;

        if (!which)
        {
            foreach (var obj in OPPS.panel_objs)
            {
                // use_obj is skipped, so its interactable state stays as the caller left it.
                if (obj != use_obj)
                {
                    obj.GetComponent<Button>().interactable = true;
                }
            }
            OPPS.userassistant_image.enabled = false;
        }
    }
}
