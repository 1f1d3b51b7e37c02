// Stand-in for Unity's engine API (textures, PNG, screen capture, JSON): only what the game's
// scripts call. Textures keep their pixels; a capture paints the last frame's drawing record.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        /// <summary>Row 0 is the bottom row, as in Unity.</summary>
        internal readonly Color[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && x < width && y >= 0 && y < height) pixels[y * width + x] = color;
        }

        public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, pixels.Length); }

        /// <summary>Pixels are used as they are set; there is no GPU copy to update.</summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        internal Color GetPixel(int x, int y) { return pixels[y * width + x]; }

        /// <summary>An 8-bit RGBA PNG, top row first, so that pictures come out upright.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);   // filter: none
                for (int x = 0; x < width; x++)
                {
                    Color c = GetPixel(x, y);
                    raw.WriteByte(Byte(c.r)); raw.WriteByte(Byte(c.g)); raw.WriteByte(Byte(c.b)); raw.WriteByte(Byte(c.a));
                }
            }
            var idat = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true)) raw.WriteTo(z);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, (uint)width); BigEndian(ihdr, 4, (uint)height);
            ihdr[8] = 8; ihdr[9] = 6;   // 8 bits, RGBA
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", idat.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte Byte(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }

        static void BigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head); s.Write(data);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            var tail = new byte[4];
            BigEndian(tail, 0, ~crc);
            s.Write(tail);
        }
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// Paints the last frame's drawing record into a texture of the screen's size: nearest
        /// sampling, GUI.color as tint, alpha blending. No nine-slicing and no glyphs.
        /// </summary>
        public static Texture2D CaptureScreenshotAsTexture()
        {
            int w = Screen.width, h = Screen.height;
            var shot = new Texture2D(w, h, TextureFormat.RGBA32, false);
            for (int i = 0; i < shot.pixels.Length; i++) shot.pixels[i] = Color.black;
            foreach (GUI.Drawn d in GUI.LastFrame)
            {
                Texture2D t = d.texture;
                Rect r = d.rect;
                if (d.scaleMode == ScaleMode.ScaleToFit)
                {
                    float k = Mathf.Min(r.width / t.width, r.height / t.height);
                    r = new Rect(r.center.x - t.width * k / 2f, r.center.y - t.height * k / 2f, t.width * k, t.height * k);
                }
                int x0 = Math.Max(0, (int)Math.Round(r.x)), x1 = Math.Min(w, (int)Math.Round(r.xMax));
                int y0 = Math.Max(0, (int)Math.Round(r.y)), y1 = Math.Min(h, (int)Math.Round(r.yMax));
                for (int py = y0; py < y1; py++)
                {
                    // Screen rows run downward; texture rows upward.
                    int ty = t.height - 1 - Math.Min(t.height - 1, (int)((py + 0.5f - r.y) / r.height * t.height));
                    for (int px = x0; px < x1; px++)
                    {
                        int tx = Math.Min(t.width - 1, (int)((px + 0.5f - r.x) / r.width * t.width));
                        Color s = t.GetPixel(tx, ty);
                        float a = s.a * d.color.a;
                        int at = (h - 1 - py) * w + px;
                        Color o = shot.pixels[at];
                        shot.pixels[at] = new Color(
                            s.r * d.color.r * a + o.r * (1f - a),
                            s.g * d.color.g * a + o.g * (1f - a),
                            s.b * d.color.b * a + o.b * (1f - a), 1f);
                    }
                }
            }
            return shot;
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions Fields = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>An object's public fields, as Unity serialises them.</summary>
        public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), Fields); }

        /// <summary>Throws on text that is not JSON, as Unity's does.</summary>
        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, Fields); }
    }
}
