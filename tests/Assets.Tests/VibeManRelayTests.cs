using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using Xunit;

// issue 4: オンラインのカードの命令はマスターへ届き、マスターがバイブマンへ書き込む
public class VibeManRelayTests
{
    [Fact]
    public async Task Card_command_reaches_the_masters_serial_port_and_the_player_list_follows_the_room()
    {
        Scene.Reset();
        var socat = Process.Start(new ProcessStartInfo("socat", "-d -d pty,raw,echo=0 pty,raw,echo=0") { RedirectStandardError = true, UseShellExecute = false });
        try
        {
            string pty() { var l = socat.StandardError.ReadLine(); return l.Substring(l.IndexOf("/dev/")); }
            string a = pty(), b = pty();
            Environment.SetEnvironmentVariable("EYEMOT_SERIAL_PORT", a);
            SerialManager.PortReset();
            PhotonNetwork.ConnectUsingSettings("1");
            PhotonNetwork.JoinOrCreateRoom("room", new RoomOptions(), TypedLobby.Default);
            PhotonNetwork.player.NickName = "host";
            var go = new GameObject("VibeMan");
            go.AddComponent<PhotonView>();
            var vms = Scene.Add<VibeManStates>(go, ("playerlist_tmp", Scene.Ui<TextMeshProUGUI>("list")));
            StandIn.Tick();
            PhotonNetwork.AddRemotePlayer("guest");
            Assert.Equal(("host\nguest", true), (vms.playerlist_tmp.text, vms.master_is_me));
            using (var other = new FileStream(b, FileMode.Open, FileAccess.Read))
            {
                var buf = new byte[8];
                var read = Task.Run(() => { int n = 0; while (n < 8) n += other.Read(buf, n, 8 - n); });
                vms.PunRPC_VibeWrite_Send("8:3:100\n", "host", "ワンショット", "100", "3", "12:00:00");
                Assert.Same(read, await Task.WhenAny(read, Task.Delay(3000)));
                Assert.Equal("8:3:100\n", Encoding.ASCII.GetString(buf));
            }
        }
        finally
        {
            socat.Kill();
            PhotonNetwork.Disconnect();
            Environment.SetEnvironmentVariable("EYEMOT_SERIAL_PORT", "/dev/null/none");
            SerialManager.PortReset();
        }
    }
}
