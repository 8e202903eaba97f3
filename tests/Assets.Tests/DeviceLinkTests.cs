using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

// issue 4: VibeMan へのシリアル出力と NTP 時刻 (どちらもこのマシンの中で)
public class DeviceLinkTests
{
    [Fact]
    public async Task Serial_command_line_arrives_at_the_other_end_of_a_pty_pair()
    {
        var socat = Process.Start(new ProcessStartInfo("socat", "-d -d pty,raw,echo=0 pty,raw,echo=0") { RedirectStandardError = true, UseShellExecute = false });
        try
        {
            string pty() { var l = socat.StandardError.ReadLine(); return l.Substring(l.IndexOf("/dev/")); }
            string a = pty(), b = pty();
            Environment.SetEnvironmentVariable("EYEMOT_SERIAL_PORT", a);
            SerialManager.PortReset();
            Assert.Equal((a, int.Parse(a.Substring(9))), (SerialManager.comPortStr, SerialManager.Decport));
            using (var other = new FileStream(b, FileMode.Open, FileAccess.Read))
            {
                var buf = new byte[8];
                var read = Task.Run(() => { int n = 0; while (n < 8) n += other.Read(buf, n, 8 - n); });
                SerialManager.Write("8:2:100\n");
                Assert.Same(read, await Task.WhenAny(read, Task.Delay(3000)));
                Assert.Equal("8:2:100\n", Encoding.ASCII.GetString(buf));
            }
        }
        finally
        {
            socat.Kill();
            Environment.SetEnvironmentVariable("EYEMOT_SERIAL_PORT", "/dev/null/none");
            SerialManager.PortReset();
        }
        Assert.Equal((-1, "未接続"), (SerialManager.Decport, SerialManager.comPortStr));
    }

    [Fact]
    public void Ntp_time_comes_from_the_server_setting_and_false_when_it_stays_silent()
    {
        var sent = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
        using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            Environment.SetEnvironmentVariable("EYEMOT_NTP_SERVER", "127.0.0.1:" + ((IPEndPoint)server.Client.LocalEndPoint).Port);
            Task.Run(() =>
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                var req = server.Receive(ref from);
                var res = new byte[48];
                res[0] = (byte)(req[0] & 0x38 | 4); // 同じ版, Mode=4(server)
                uint sec = (uint)(sent - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
                for (int i = 0; i < 4; i++) res[40 + i] = (byte)(sec >> 24 - 8 * i);
                res[44] = 0x80; // 0.5 秒
                server.Send(res, 48, from);
            });
            Assert.True(NTPTime.TryGet(out var now, 2000));
            Assert.Equal(sent.AddMilliseconds(500), now.ToUniversalTime());
            var watch = Stopwatch.StartNew();
            Assert.False(NTPTime.TryGet(out _, 300));
            Assert.InRange(watch.ElapsedMilliseconds, 250, 2000);
        }
    }
}
