// Stand-in for Unity's media: Texture2D (PNG/JPG through System.Drawing), Sprite, AudioClip, AudioSource, AudioMixer, WWW (file:// and WAV), Microphone, WebCamTexture.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class UnityException : Exception { public UnityException(string message) : base(message) { } }

    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public abstract class Texture : Object
    {
        public abstract int width { get; }
        public abstract int height { get; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    // 画素は Unity と同じく左下から行ごとに並ぶ
    public class Texture2D : Texture
    {
        int w, h;
        Color32[] pixels;
        bool readable = true;
        public Texture2D(int width, int height) { w = width; h = height; pixels = new Color32[w * h]; }
        public override int width => w;
        public override int height => h;

        Color32[] Readable() => readable ? pixels : throw new UnityException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
        public Color32[] GetPixels32() => (Color32[])Readable().Clone();
        public Color[] GetPixels() => Readable().Select(c => (Color)c).ToArray();
        /// <summary>
        /// Out-of-range coordinates are always clamped here. Unity clamps or repeats them according
        /// to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => Readable()[Mathf.Clamp(y, 0, h - 1) * w + Mathf.Clamp(x, 0, w - 1)];
        public void SetPixels32(Color32[] colors) => Array.Copy(colors, Readable(), pixels.Length);
        public void SetPixels(Color[] colors) { Readable(); for (int i = 0; i < pixels.Length; i++) pixels[i] = colors[i]; }
        public void SetPixel(int x, int y, Color c) => Readable()[y * w + x] = c;
        /// <summary>
        /// Does nothing, since the pixel array is the only copy. Unity uploads the pixels to the
        /// GPU here.
        /// </summary>
        public void Apply() { }
        public bool Resize(int width, int height) { w = width; h = height; pixels = new Color32[w * h]; return true; }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) => readable &= !makeNoLongerReadable;

        public bool LoadImage(byte[] data)
        {
            System.Drawing.Bitmap bmp;
            try { bmp = new System.Drawing.Bitmap(new MemoryStream(data)); _ = bmp.Width; } catch (ArgumentException) { return false; } // Mono は最初の使用で投げる
            using (bmp)
            {
                w = bmp.Width; h = bmp.Height; pixels = new Color32[w * h]; readable = true;
                var d = bmp.LockBits(new System.Drawing.Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var buf = new byte[d.Stride * h];
                Marshal.Copy(d.Scan0, buf, 0, buf.Length);
                bmp.UnlockBits(d);
                for (int y = 0; y < h; y++)
                    for (int x = 0, i = y * d.Stride; x < w; x++, i += 4) pixels[(h - 1 - y) * w + x] = new Color32(buf[i + 2], buf[i + 1], buf[i], buf[i + 3]);
            }
            return true;
        }

        byte[] Encode(ImageFormat format)
        {
            using (var bmp = new System.Drawing.Bitmap(w, h, PixelFormat.Format32bppArgb))
            using (var ms = new MemoryStream())
            {
                var d = bmp.LockBits(new System.Drawing.Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                var buf = new byte[d.Stride * h];
                for (int y = 0; y < h; y++)
                    for (int x = 0, i = y * d.Stride; x < w; x++, i += 4) { var c = pixels[(h - 1 - y) * w + x]; buf[i] = c.b; buf[i + 1] = c.g; buf[i + 2] = c.r; buf[i + 3] = c.a; }
                Marshal.Copy(buf, 0, d.Scan0, buf.Length);
                bmp.UnlockBits(d);
                bmp.Save(ms, format);
                return ms.ToArray();
            }
        }
        public byte[] EncodeToPNG() => Encode(ImageFormat.Png);
        public byte[] EncodeToJPG() => Encode(ImageFormat.Jpeg);
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector4 border { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture?.name };
    }

    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public class AudioClip : Object
    {
        float[] data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency == 0 ? 0 : (float)samples / frequency;
        public AudioDataLoadState loadState { get; internal set; } = AudioDataLoadState.Loaded;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        // offsetSamples からクリップの終わりを越えたら頭に戻って読む (Unity と同じ)
        public bool GetData(float[] buffer, int offsetSamples)
        {
            if (data.Length == 0) return false;
            for (int i = 0; i < buffer.Length; i++) buffer[i] = data[(offsetSamples * channels + i) % data.Length];
            return true;
        }
        public bool SetData(float[] buffer, int offsetSamples)
        {
            if (data.Length == 0) return false;
            for (int i = 0; i < buffer.Length; i++) data[(offsetSamples * channels + i) % data.Length] = buffer[i];
            return true;
        }
    }

    // 再生は状態だけ: 開始からの時間を代役の時計で数え、クリップの長さを過ぎたら止まる (loop なら続く)
    public class AudioSource : Behaviour
    {
        float started; bool playing, paused; float pausedAt;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public AudioClip lastOneShot { get; private set; }
        float Elapsed => paused ? pausedAt : Time.time - started;
        public bool isPlaying => playing && !paused && clip != null && (loop || Elapsed < clip.length);
        public float time
        {
            get => !playing || clip == null || clip.length == 0 ? 0 : loop ? Elapsed % clip.length : Mathf.Min(Elapsed, clip.length);
            set { started = Time.time - value; pausedAt = value; }
        }
        public void Play() { playing = true; paused = false; started = Time.time; }
        public void Stop() { playing = paused = false; }
        public void Pause() { if (playing && !paused) { pausedAt = Elapsed; paused = true; } }
        public void UnPause() { if (paused) { paused = false; started = Time.time - pausedAt; } }
        /// <summary>
        /// Only records the clip and ignores volumeScale. Unity actually plays the clip, mixed over
        /// the current one.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => lastOneShot = clip;
    }

    // ファイル (file:// または絶対パス) だけを同期で読む
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string url;
        readonly byte[] bytes;
        public bool isDone => true;
        public override bool keepWaiting => false;
        public WWW(string url)
        {
            this.url = url;
            var path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(url.Substring(7)) : url;
            try { bytes = File.ReadAllBytes(path); } catch (IOException e) { Debug.LogError(e.Message); bytes = new byte[0]; }
        }
        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        public Texture2D textureNonReadable { get { var t = texture; t.Apply(false, true); return t; } }
        public AudioClip GetAudioClip(bool threeD, bool stream) => Wav.Decode(bytes, Path.GetFileNameWithoutExtension(url));
        public void Dispose() { }
    }

    // PCM WAV (8/16/24/32 bit 整数, 32 bit float) を読む
    static class Wav
    {
        internal static AudioClip Decode(byte[] b, string name)
        {
            var failed = new AudioClip { name = name, loadState = AudioDataLoadState.Failed };
            if (b.Length < 12 || System.Text.Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || System.Text.Encoding.ASCII.GetString(b, 8, 4) != "WAVE") return failed;
            int format = 0, channels = 0, rate = 0, bits = 0;
            for (int p = 12; p + 8 <= b.Length;)
            {
                string id = System.Text.Encoding.ASCII.GetString(b, p, 4); int size = BitConverter.ToInt32(b, p + 4); p += 8;
                if (id == "fmt ") { format = BitConverter.ToInt16(b, p); channels = BitConverter.ToInt16(b, p + 2); rate = BitConverter.ToInt32(b, p + 4); bits = BitConverter.ToInt16(b, p + 14); }
                else if (id == "data" && channels > 0 && (format == 1 || format == 3 || format == 0xFFFE))
                {
                    int step = bits / 8, n = Math.Min(size, b.Length - p) / step;
                    var f = new float[n];
                    for (int i = 0, q = p; i < n; i++, q += step)
                        f[i] = bits == 8 ? (b[q] - 128) / 128f : bits == 16 ? BitConverter.ToInt16(b, q) / 32768f
                            : bits == 24 ? ((b[q] | b[q + 1] << 8 | (sbyte)b[q + 2] << 16)) / 8388608f
                            : format == 3 ? BitConverter.ToSingle(b, q) : BitConverter.ToInt32(b, q) / 2147483648f;
                    var clip = AudioClip.Create(name, n / channels, channels, rate, false);
                    clip.SetData(f, 0);
                    return clip;
                }
                p += size + (size & 1);
            }
            return failed;
        }
    }

    // マイクはホスト側が StandIn.microphones に並べた名前だけ。録音位置は代役の時計で進み、音は StandIn.micSound (その後は無音)
    public static class Microphone
    {
        static readonly Dictionary<string, (AudioClip clip, float start, bool loop)> recording = new Dictionary<string, (AudioClip, float, bool)>();
        public static string[] devices => (string[])StandIn.microphones.Clone();
        static string Key(string d) => string.IsNullOrEmpty(d) ? StandIn.microphones.FirstOrDefault() ?? "" : d;
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (!StandIn.microphones.Contains(Key(deviceName))) { Debug.LogError("Microphone device not found: " + deviceName); return null; }
            var clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            clip.SetData(StandIn.micSound, 0);
            recording[Key(deviceName)] = (clip, Time.time, loop);
            return clip;
        }
        public static void End(string deviceName) => recording.Remove(Key(deviceName));
        public static int GetPosition(string deviceName)
        {
            if (!recording.TryGetValue(Key(deviceName), out var r)) return 0;
            var pos = (int)((Time.time - r.start) * r.clip.frequency);
            return r.loop ? pos % r.clip.samples : Math.Min(pos, r.clip.samples);
        }
    }

    public struct WebCamDevice { public string name { get; internal set; } }

    // カメラはホスト側が StandIn.webCams に並べた名前だけ。画素は黒
    public class WebCamTexture : Texture
    {
        public static WebCamDevice[] devices => StandIn.webCams.Select(n => new WebCamDevice { name = n }).ToArray();
        public string deviceName { get; set; }
        public bool isPlaying { get; private set; }
        public WebCamTexture(string deviceName) { this.deviceName = deviceName; }
        public override int width => isPlaying ? 640 : 16;
        public override int height => isPlaying ? 480 : 16;
        public void Play() => isPlaying = StandIn.webCams.Contains(deviceName);
        public void Stop() => isPlaying = false;
        public Color32[] GetPixels32() => new Color32[width * height];
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        /// <summary>
        /// Stores any name and always reports success. Unity returns false for a name that is not
        /// an exposed parameter of the mixer. GetFloat here finds only values set earlier.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}
