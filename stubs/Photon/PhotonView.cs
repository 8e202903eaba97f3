// Photon PUN classic の PhotonView / PunRPC / PhotonTargets / PhotonMessageInfo の代役
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public enum PhotonTargets { All, Others, MasterClient }

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly double timestamp;

    public PhotonMessageInfo(PhotonPlayer player, int serverTimestamp) { sender = player; timestamp = serverTimestamp / 1000.0; }
}

public class PhotonView : UnityEngine.MonoBehaviour
{
    // 部屋の中で、この端末も宛先 (All、自分がマスターなら MasterClient) のときにここで実行する
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (!PhotonNetwork.inRoom) { Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all."); return; }
        // Others, and MasterClient when this client is not master, reach nobody in this stub
        // because no other client exists. PUN would deliver them to the other players.
        if (target == PhotonTargets.Others || target == PhotonTargets.MasterClient && !PhotonNetwork.isMasterClient) return;
        RpcFrom(PhotonNetwork.player, methodName, parameters);
    }

    // sender からの RPC を、このビューの GameObject の [PunRPC] メソッドで実行する。ホスト側からも呼べる
    public void RpcFrom(PhotonPlayer sender, string methodName, params object[] parameters)
    {
        var info = new PhotonMessageInfo(sender, PhotonNetwork.ServerTimestamp);
        int called = 0;
        foreach (var mb in GetComponents<UnityEngine.MonoBehaviour>())
            foreach (var m in mb.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Where(m => m.Name == methodName && m.IsDefined(typeof(PunRPC), true)))
            {
                var ps = m.GetParameters();
                var args = ps.Length == parameters.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo) ? parameters.Append(info).ToArray() : parameters;
                if (ps.Length != args.Length) continue;
                m.Invoke(mb, args);
                called++;
            }
        if (called == 0) Debug.LogError("PhotonView on " + name + " has no method \"" + methodName + "\" marked with the [PunRPC] property! Args: " + parameters.Length);
    }
}
