/*
 * Tests the serial command output of SerialManager against a pseudo-terminal pair opened by
 * VibeBox, and NTPTime.TryGet against a UDP server on the loopback address named in
 * EYEMOT_NTP_SERVER. The server answers exactly one request with a hand-built 48-byte reply, so a
 * second call has to time out.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

// VibeMan へのシリアル出力と NTP 時刻 (どちらもこのマシンの中で)
public class DeviceLinkTests
{
    [Fact]
    public void Serial_command_line_arrives_at_the_other_end_of_a_pty_pair()
    {
        Scene.Reset();
        using (var box = new VibeBox())
        {
            // The port number is taken from the port name after its first nine characters, so a
            // name such as "/dev/pts/7" gives 7.
            Assert.Equal((box.Port, int.Parse(box.Port.Substring(9))), (SerialManager.comPortStr, SerialManager.Decport));
            SerialManager.Write("8:2:100\n");
            Assert.Equal("8:2:100\n", box.Take("\n"));
        }
        // Once the box is disposed SerialManager is back to no port, -1, and the 未接続 text.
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
                // Seconds since 1900, the NTP epoch, fill the transmit timestamp's integer part at
                // bytes 40 to 43; the fraction follows at 44 to 47, where 0x80 in its top byte is
                // 2^31 / 2^32 = 0.5 s.
                uint sec = (uint)(sent - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
                // The shift is 24 - 8 * i because - binds tighter than >>, giving shifts 24, 16, 8
                // and 0: the most significant byte first, as NTP sends it.
                for (int i = 0; i < 4; i++) res[40 + i] = (byte)(sec >> 24 - 8 * i);
                res[44] = 0x80; // 0.5 秒
                server.Send(res, 48, from);
            });
            Assert.True(NTPTime.TryGet(out var now, 2000));
            Assert.Equal(sent.AddMilliseconds(500), now.ToUniversalTime());
            var watch = Stopwatch.StartNew();
            // The server task has already used its one reply, so this request goes unanswered and
            // TryGet must give false after about its 300 ms, not hang.
            Assert.False(NTPTime.TryGet(out _, 300));
            Assert.InRange(watch.ElapsedMilliseconds, 250, 2000);
        }
    }
}
