// Stand-in for Unity's textures: a real pixel buffer, PNG in and out; nothing is drawn on the GPU.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        protected int m_Width, m_Height;
        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int w, int h, int depth) { m_Width = w; m_Height = h; }
        public static RenderTexture active { get; set; }
        public static RenderTexture GetTemporary(int w, int h, int depth = 0) { return new RenderTexture(w, h, depth); }
        public static void ReleaseTemporary(RenderTexture rt) { }
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;
        public TextureFormat format { get; private set; }

        public Texture2D(int w, int h) : this(w, h, TextureFormat.RGBA32, true) { }
        public Texture2D(int w, int h, TextureFormat f, bool mipmap) { format = f; Resize(w, h); }

        public bool Resize(int w, int h)
        {
            m_Width = w; m_Height = h; m_Pixels = new Color[w * h];
            return true;
        }
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        public Color GetPixel(int x, int y)
        {
            x = wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(x, 0, m_Width - 1) : ((x % m_Width) + m_Width) % m_Width;
            y = wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(y, 0, m_Height - 1) : ((y % m_Height) + m_Height) % m_Height;
            return m_Pixels[y * m_Width + x];
        }
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            int x = Mathf.FloorToInt(fx), y = Mathf.FloorToInt(fy);
            float tx = fx - x, ty = fy - y;
            return Color.Lerp(Color.Lerp(GetPixel(x, y), GetPixel(x + 1, y), tx), Color.Lerp(GetPixel(x, y + 1), GetPixel(x + 1, y + 1), tx), ty);
        }
        public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }
        public void SetPixels(Color[] c) { Array.Copy(c, m_Pixels, Math.Min(c.Length, m_Pixels.Length)); }
        public Color32[] GetPixels32() { return Array.ConvertAll(m_Pixels, c => (Color32)c); }
        public void SetPixels32(Color32[] c) { SetPixels(Array.ConvertAll(c, p => (Color)p)); }

        // Nothing is rendered, so the screen and RenderTexture.active read as blank.
        public void ReadPixels(Rect source, int destX, int destY) { }

        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = m_Height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 c = m_Pixels[y * m_Width + x];
                    raw.Write(new[] { c.r, c.g, c.b, c.a }, 0, 4);
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            BE(ihdr, 0, m_Width); BE(ihdr, 4, m_Height); ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BE(byte[] b, int i, int v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }
        static int BE(byte[] b, int i) { return b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[data.Length + 12];
            BE(b, 0, data.Length);
            for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
            data.CopyTo(b, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < b.Length - 4; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
            }
            BE(b, b.Length - 4, (int)~crc);
            s.Write(b, 0, b.Length);
        }

        // Reads an 8-bit non-interlaced PNG (gray, RGB, gray+alpha or RGBA); other images keep their size only.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 33 || data[0] != 137 || data[1] != 80) return false;
            var idat = new MemoryStream();
            int depth = 0, type = 0, lace = 0;
            for (int p = 8; p + 8 <= data.Length;)
            {
                int len = BE(data, p);
                string t = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
                if (t == "IHDR") { Resize(BE(data, p + 8), BE(data, p + 12)); depth = data[p + 16]; type = data[p + 17]; lace = data[p + 20]; }
                else if (t == "IDAT") idat.Write(data, p + 8, len);
                p += len + 12;
            }
            int n = type == 0 ? 1 : type == 2 ? 3 : type == 4 ? 2 : type == 6 ? 4 : 0;
            if (depth != 8 || n == 0 || lace != 0) return true;
            idat.Position = 0;
            var raw = new MemoryStream();
            using (var zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.CopyTo(raw);
            byte[] r = raw.ToArray();
            int stride = m_Width * n;
            var prev = new byte[stride];
            for (int row = 0; row < m_Height; row++)
            {
                int o = row * (stride + 1);
                byte f = r[o];
                var cur = new byte[stride];
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= n ? cur[i - n] : 0, b = prev[i], c = i >= n ? prev[i - n] : 0;
                    int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c);
                    int pred = f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
                    cur[i] = (byte)(r[o + 1 + i] + pred);
                }
                for (int x = 0; x < m_Width; x++)
                {
                    int q = x * n;
                    byte g = cur[q];
                    m_Pixels[(m_Height - 1 - row) * m_Width + x] = n == 1 ? new Color32(g, g, g, 255) : n == 2 ? new Color32(g, g, g, cur[q + 1])
                        : new Color32(g, cur[q + 1], cur[q + 2], n == 4 ? cur[q + 3] : (byte)255);
                }
                prev = cur;
            }
            return true;
        }
    }
}
