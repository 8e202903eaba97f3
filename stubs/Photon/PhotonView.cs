// Photon PUN classic の PhotonView / PunRPC / PhotonTargets / PhotonMessageInfo / Photon.MonoBehaviour / Photon.PunBehaviour の代役
using System;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly PhotonView photonView;
    public readonly double timestamp;

    public PhotonMessageInfo(PhotonPlayer player, int serverTimestamp, PhotonView view) { sender = player; photonView = view; timestamp = serverTimestamp / 1000.0; }
}

public class PhotonView : UnityEngine.MonoBehaviour
{
    public int viewID;

    // 部屋の中で、この端末も宛先 (All 系、自分がマスターなら MasterClient) のときにここで実行する
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (!PhotonNetwork.inRoom) { Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all."); return; }
        if (target == PhotonTargets.Others || target == PhotonTargets.OthersBuffered || target == PhotonTargets.MasterClient && !PhotonNetwork.isMasterClient) return;
        RpcFrom(PhotonNetwork.player, methodName, parameters);
    }

    // sender からの RPC を、このビュー (と同じ viewID のビュー) の GameObject の [PunRPC] メソッドで実行する。ホスト側からも呼べる
    public void RpcFrom(PhotonPlayer sender, string methodName, params object[] parameters)
    {
        var info = new PhotonMessageInfo(sender, PhotonNetwork.ServerTimestamp, this);
        int called = 0;
        foreach (var view in FindObjectsOfType<PhotonView>().Where(v => v != this && viewID != 0 && v.viewID == viewID).Prepend(this))
            foreach (var mb in view.GetComponents<UnityEngine.MonoBehaviour>())
                foreach (var m in mb.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Where(m => m.Name == methodName && m.IsDefined(typeof(PunRPC), true)))
                {
                    var ps = m.GetParameters();
                    var args = ps.Length == parameters.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo) ? parameters.Append(info).ToArray() : parameters;
                    if (ps.Length != args.Length) continue;
                    m.Invoke(mb, args);
                    called++;
                }
        if (called == 0) Debug.LogError("PhotonView with ID " + viewID + " has no method \"" + methodName + "\" marked with the [PunRPC] property! Args: " + parameters.Length);
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    // PUN が名前で送るコールバック
    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
        public virtual void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged) { }
        public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) { }
    }
}
