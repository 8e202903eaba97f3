/*
 * Shares webcam video between Photon room members and routes it onto the RawImages of cards.
 * LocalWebCamera opens a camera for a pin and closes the device only when no other pin still maps
 * to it. Start sends every open camera as a JPEG by RPC every 0.2 s, keyed by player ID*10+device.
 * Receivers decode each key into its own texture and show it on every pin whose playerid_dic entry
 * maps to that key. CallOnlinePlayer_RawImage asks the others for their camera counts, which come
 * back as "name_index" entries added to the panel and background dropdowns.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

//カードごとにwebカメラを開け閉めし、ルームの人のカメラ映像をカードのRawImageへ振り分ける
public class PhotonVideoChatManager : MonoBehaviour
{
    public List<string> webcamdevice_list { get; private set; }
    public int webcam_length { get { return webcamdevice_list.Count; } }
    public List<string> rawimagename_list { get; private set; } = new List<string>(); //"名前_カメラ番号"

    Dictionary<int, RawImage> rawimage_dic = new Dictionary<int, RawImage>();          //ピン番号→RawImage
    Dictionary<int, WebCamTexture> webcam_dic = new Dictionary<int, WebCamTexture>();  //デバイス番号→映像
    Dictionary<int, int> pin_device_dic = new Dictionary<int, int>();                  //ピン番号→デバイス番号
    Dictionary<int, int> playerid_dic = new Dictionary<int, int>();                    //ピン*10+カメラ→プレイヤーID*10+カメラ
    Dictionary<int, Texture2D> receive_dic = new Dictionary<int, Texture2D>();         //プレイヤーID*10+カメラ→受け取った映像

    private void Awake()
    {
        webcamdevice_list = WebCamTexture.devices.Select(d => d.name).ToList();
    }

    private IEnumerator Start()
    {
        //使っているカメラの映像をルームの人へ送る
        while (true)
        {
            yield return new WaitForSeconds(0.2f);
            // Outside a room the loop keeps waiting rather than ending, so sending starts once a
            // room is joined.
            if (!PhotonNetwork.inRoom) continue;
            foreach (var d in webcam_dic)
            {
                // A new Texture2D copies each frame so it can be JPEG-encoded. Destroying it after
                // the RPC keeps textures from piling up at five per second per camera.
                var tex = new Texture2D(d.Value.width, d.Value.height);
                tex.SetPixels32(d.Value.GetPixels32());
                tex.Apply();
                // The id packs sender and device together: player 3, device 1 gives 31. It stays
                // distinct only for device numbers 0..9.
                GetComponent<PhotonView>().RPC("PunRPC_ReceiveFrame", PhotonTargets.Others, PhotonNetwork.player.ID * 10 + d.Key, tex.EncodeToJPG());
                Destroy(tex);
            }
        }
    }

    public void RawImageSet(int pin, RawImage rawimage)
    {
        rawimage_dic[pin] = rawimage;
    }

    /// <summary>
    /// value comes first and key second, the reverse of the dictionary's key-to-value order.
    /// </summary>
    public void PlayerID_Set(int value, int key)
    {
        playerid_dic[key] = value;
    }

    public void PlayerID_Remove(int value, int key)
    {
        playerid_dic.Remove(key);
    }

    //on:カメラを開いて映像を返す off:ほかのカードが使っていなければ閉じる(404は未使用)
    public WebCamTexture LocalWebCamera(int device, bool on, int pin)
    {
        if (!on)
        {
            // The pin's claim is dropped first, so the ContainsValue check below sees only other
            // pins still using this device.
            pin_device_dic.Remove(pin);
            if (webcam_dic.ContainsKey(device) && !pin_device_dic.ContainsValue(device))
            {
                webcam_dic[device].Stop();
                webcam_dic.Remove(device);
            }
            return null;
        }
        if (device < 0 || device >= webcam_length) return null; //このPCに無いカメラ(ルームの人のカメラの名前など)
        // Several pins can share one device; the WebCamTexture is created and started only for the
        // first of them.
        if (!webcam_dic.ContainsKey(device))
        {
            webcam_dic[device] = new WebCamTexture(webcamdevice_list[device]);
            webcam_dic[device].Play();
        }
        pin_device_dic[pin] = device;
        return webcam_dic[device];
    }

    //ルームの人にカメラを教えてもらう
    public void CallOnlinePlayer_RawImage()
    {
        GetComponent<PhotonView>().RPC("PunRPC_CallCamera", PhotonTargets.Others);
    }

    [PunRPC]
    public void PunRPC_CallCamera()
    {
        // The reply goes to all other players, not just the one who asked, so names can arrive
        // repeatedly; PunRPC_ReceiveCamera skips names already listed.
        GetComponent<PhotonView>().RPC("PunRPC_ReceiveCamera", PhotonTargets.Others, PhotonNetwork.player.NickName, webcam_length);
    }

    [PunRPC]
    public void PunRPC_ReceiveCamera(string name, int length)
    {
        var OPPS = FindObjectOfType<OnlinePortPanelStates>();
        var BGC = FindObjectOfType<BackGroundChange>();
        for (int i = 0; i < length; i++)
        {
            if (rawimagename_list.Contains(name + "_" + i)) continue;
            rawimagename_list.Add(name + "_" + i);
            if (OPPS) OPPS.VideoChatDataAddToAllPanel(name + "_" + i);
            if (BGC) BGC.AddImage_DropdownIsVideoChat(name + "_" + i);
        }
    }

    [PunRPC]
    public void PunRPC_ReceiveFrame(int id, byte[] data)
    {
        // A 2x2 texture is enough to start with because LoadImage resizes it to the JPEG. The same
        // texture object is reused for each id, so a RawImage already showing it updates with
        // every frame.
        if (!receive_dic.ContainsKey(id)) receive_dic[id] = new Texture2D(2, 2);
        receive_dic[id].LoadImage(data);
        foreach (var p in playerid_dic)
        {
            // p.Key/10 recovers the pin number: key 52 shows on pin 5's RawImage.
            if (p.Value == id && rawimage_dic.ContainsKey(p.Key / 10))
            {
                rawimage_dic[p.Key / 10].texture = receive_dic[id];
            }
        }
    }
}
