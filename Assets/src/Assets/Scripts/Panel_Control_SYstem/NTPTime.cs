/*
 * Asks an SNTP server over UDP for the current time and converts the transmit timestamp in its
 * reply to a local DateTime. TryGet returns false when the connect, the port parse, the receive or
 * the reply length fails. It does not throw in those cases.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

// SNTP(UDP 123)で時刻を取得する
// サーバーは環境変数 EYEMOT_NTP_SERVER ("host" または "host:port")、無ければ ntp.nict.jp
public static class NTPTime
{
    public static bool TryGet(out DateTime time, int timeoutMs)
    {
        time = DateTime.MinValue;
        string[] server = (Environment.GetEnvironmentVariable("EYEMOT_NTP_SERVER") ?? "ntp.nict.jp").Split(':');
        try
        {
            using (var udp = new UdpClient())
            {
                // ReceiveTimeout makes Receive throw after timeoutMs instead of blocking, and the
                // catch below turns that into false.
                udp.Client.ReceiveTimeout = timeoutMs;
                udp.Connect(server[0], server.Length > 1 ? int.Parse(server[1]) : 123);
                var request = new byte[48];
                request[0] = 0x1B; // LI=0, VN=3, Mode=3(client)
                udp.Send(request, request.Length);
                var remote = new IPEndPoint(IPAddress.Any, 0);
                byte[] res = udp.Receive(ref remote);
                // A reply shorter than the 48-byte SNTP header has no transmit timestamp at bytes
                // 40..47.
                if (res.Length < 48) return false;
                // Transmit Timestamp: 1900年からの秒(上位32bit)と端数(下位32bit)
                ulong sec = (ulong)res[40] << 24 | (ulong)res[41] << 16 | (ulong)res[42] << 8 | res[43];
                ulong frac = (ulong)res[44] << 24 | (ulong)res[45] << 16 | (ulong)res[46] << 8 | res[47];
                // frac is a fraction of 2^32, so frac*TicksPerSecond>>32 gives ticks; frac
                // 0x80000000 gives 5,000,000 ticks, which is half a second. The product stays
                // under 2^56, so the ulong cannot overflow.
                time = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(sec).AddTicks((long)(frac * (ulong)TimeSpan.TicksPerSecond >> 32)).ToLocalTime();
                return true;
            }
        }
        catch (Exception e)
        {
            Debug.Log("NTP " + server[0] + ": " + e.Message);
            return false;
        }
    }
}
