using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using ExitGames.Client.Photon;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// issue 6: オンラインのバイブマン (グループセッション・オンラインカード) を Photon の代役の部屋で
public class OnlineBoardTests : IDisposable
{
    readonly Process socat;
    readonly StringBuilder box = new StringBuilder();
    readonly string cwd = Directory.GetCurrentDirectory();
    PhotonPlayer guest;

    // 部屋 (自分がマスター + guest) と、箱 (socat の疑似端末の向こう側)
    public OnlineBoardTests()
    {
        Scene.Reset();
        Directory.SetCurrentDirectory(Scene.Dir);
        Environment.SetEnvironmentVariable("EYEMOT_NTP_SERVER", "127.0.0.1:9");
        socat = Process.Start(new ProcessStartInfo("socat", "-d -d pty,raw,echo=0 pty,raw,echo=0") { RedirectStandardError = true, UseShellExecute = false });
        string pty() { var l = socat.StandardError.ReadLine(); return l.Substring(l.IndexOf("/dev/")); }
        string a = pty(), b = pty();
        Environment.SetEnvironmentVariable("EYEMOT_SERIAL_PORT", a);
        SerialManager.PortReset();
        new Thread(() => { try { using (var s = new FileStream(b, FileMode.Open, FileAccess.Read)) for (int c; (c = s.ReadByte()) >= 0;) lock (box) box.Append((char)c); } catch { } }) { IsBackground = true }.Start();
        PhotonNetwork.ConnectUsingSettings("1");
        PhotonNetwork.JoinOrCreateRoom("部屋", new RoomOptions { CustomRoomProperties = new Hashtable { { "Tenpo_Value", 120 } } }, TypedLobby.Default);
        guest = PhotonNetwork.AddRemotePlayer("guest");
    }

    public void Dispose()
    {
        PhotonNetwork.Disconnect();
        socat.Kill();
        Environment.SetEnvironmentVariable("EYEMOT_SERIAL_PORT", "/dev/null/none");
        SerialManager.PortReset();
        Directory.SetCurrentDirectory(cwd);
    }

    string Box(string until)
    {
        StandIn.RunUntil(() => { lock (box) return box.ToString().EndsWith(until); }, 3000);
        lock (box) { var s = box.ToString(); box.Clear(); return s; }
    }

    // シーンのローダーの代わり: シリアライズされるフィールドで空いているものを部品 (Image・Button、子に Image/TMP/Text ×5) で埋める
    static T Wire<T>(GameObject go, params (string f, object v)[] set) where T : Component
    {
        bool on = go.activeSelf;
        go.SetActive(false);
        var c = go.AddComponent<T>();
        foreach (var (f, v) in set) Scene.Set(c, f, v);
        for (var t = typeof(T); t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var e = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !typeof(Object).IsAssignableFrom(e) || f.GetValue(c) != null) continue;
                object Make() => e == typeof(Sprite) ? Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero) : Part(e, go.transform);
                if (!f.FieldType.IsArray) { f.SetValue(c, Make()); continue; }
                var a = Array.CreateInstance(e, 5);
                for (int i = 0; i < 5; i++) a.SetValue(Make(), i);
                f.SetValue(c, a);
            }
        go.SetActive(on);
        return c;
    }

    static object Part(Type t, Transform parent)
    {
        var g = new GameObject(t.Name, typeof(RectTransform), typeof(Image), typeof(Button));
        g.transform.SetParent(parent, false);
        for (int i = 0; i < 5; i++) new GameObject("c" + i, typeof(RectTransform), typeof(Image), typeof(TextMeshProUGUI), typeof(Text), typeof(Button)).transform.SetParent(g.transform, false);
        if (t == typeof(GameObject)) return g;
        if (t == typeof(TMP_Dropdown)) { var d = g.AddComponent<TMP_Dropdown>(); d.captionText = g.GetComponentInChildren<TextMeshProUGUI>(); return d; }
        return g.GetComponent(t) is Component k && k ? k : g.AddComponent(t);
    }

    GroupSessionScene Session(bool master = true)
    {
        if (!master) PhotonNetwork.SetMasterClient(guest);
        var go = new GameObject("GroupSession");
        var gss = Wire<GroupSessionScene>(go, ("m_photonView", go.AddComponent<PhotonView>()));
        StandIn.Tick();
        File.WriteAllText("/tmp/gss_exc.txt", string.Join("\n", StandIn.exceptions)); Assert.Empty(StandIn.exceptions);
        return gss;
    }

    static T F<T>(object o, string f) => (T)o.GetType().GetField(f, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
    static Transform[] Kids(object g, string f) => F<GameObject>(g, f).transform.Cast<Transform>().Where(t => t.name.EndsWith("(Clone)")).ToArray();
    static string Log(GroupSessionScene g) => string.Join("|", Kids(g, "loglist_content").Select(t => t.GetComponentInChildren<TextMeshProUGUI>().text.Replace(" ", "")));
    static TextMeshProUGUI[] Row(GroupSessionScene g, int pin) => Kids(g, "pinlist_content")[pin - 2].GetComponentsInChildren<TextMeshProUGUI>();

    [Fact]
    public void Master_writes_the_pulses_guests_send_to_the_box_and_logs_them()
    {
        var gss = Session();
        Assert.Equal(("- 受信(Master) -", "ConnectingPlayer : 2", "部屋", SerialManager.comPortStr), (F<TMP_Text>(gss, "mineStates").text, F<TextMeshProUGUI>(gss, "connectingplayer_tmp").text, F<TextMeshProUGUI>(gss, "roomname_tmp").text, F<TextMeshProUGUI>(gss, "portname_tmp").text));
        Assert.Matches("^(Dog|Cat|Lion|Mouse|Rabbit|Penguin|Panda|Hamster)[0-9]+$", PhotonNetwork.player.NickName);
        gss.m_photonView.RpcFrom(guest, "PunRPC_WriteMessages", "9", "0", "guest", "3");
        Assert.Equal("9:3\n", Box("\n"));
        gss.m_photonView.RpcFrom(guest, "PunRPC_WriteMessages", "8", "500", "guest", "9");
        Assert.Equal("8:9:500\n", Box("\n"));
        Assert.Equal("guestレ0|guestド500", Log(gss));
        gss.ResetLogList();
        StandIn.Tick();
        Assert.Equal("", Log(gss));
    }
}
