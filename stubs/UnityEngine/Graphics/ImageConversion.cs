// Stand-in for the Unity engine (UnityEngine.ImageConversion): real PNG writing and reading (8-bit, non-interlaced).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public static class ImageConversion
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] crcTable;

        static uint Crc(byte[] data, int start, int count)
        {
            if (crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                crcTable = t;
            }
            uint crc = 0xFFFFFFFFu;
            for (int i = start; i < start + count; i++) crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }

        static void WriteBE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
        static uint ReadBE(byte[] b, int i) => (uint)(b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]);

        static void Chunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) buf[i] = (byte)type[i];
            Array.Copy(data, 0, buf, 4, data.Length);
            WriteBE(s, (uint)data.Length);
            s.Write(buf, 0, buf.Length);
            WriteBE(s, Crc(buf, 0, buf.Length));
        }

        // RGBA, 8 bits a channel; PNG rows run from the top, texture rows from the bottom.
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            // Always writes an RGBA PNG; Unity leaves the alpha channel out when it encodes an
            // RGB24 texture.
            int w = tex.width, h = tex.height;
            byte[] px = tex.RawRGBA;
            var raw = new byte[h * (w * 4 + 1)];
            for (int r = 0; r < h; r++)
                Array.Copy(px, (h - 1 - r) * w * 4, raw, r * (w * 4 + 1) + 1, w * 4);
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            var ihdr = new MemoryStream();
            WriteBE(ihdr, (uint)w); WriteBE(ihdr, (uint)h);
            ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            var png = new MemoryStream();
            png.Write(Signature, 0, 8);
            Chunk(png, "IHDR", ihdr.ToArray());
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // Reads 8-bit grey, grey+alpha, RGB, RGBA and palette PNGs; anything else leaves the texture as it is and answers false.
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            // markNonReadable is ignored, so the texture stays readable; in Unity, true drops the
            // CPU-side copy of the pixels. Unity also decodes JPEG data, which fails the signature
            // check here and gives false.
            if (data == null || data.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (data[i] != Signature[i]) return false;
            int w = 0, h = 0, type = 0;
            byte[] palette = null, alpha = null;
            var idat = new MemoryStream();
            try
            {
                for (int p = 8; p + 8 <= data.Length;)
                {
                    int len = (int)ReadBE(data, p);
                    string kind = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
                    int at = p + 8;
                    if (kind == "IHDR")
                    {
                        w = (int)ReadBE(data, at); h = (int)ReadBE(data, at + 4); type = data[at + 9];
                        if (data[at + 8] != 8 || data[at + 12] != 0) return false;
                    }
                    else if (kind == "PLTE") palette = data.AsSpan(at, len).ToArray();
                    else if (kind == "tRNS") alpha = data.AsSpan(at, len).ToArray();
                    else if (kind == "IDAT") idat.Write(data, at, len);
                    else if (kind == "IEND") break;
                    p = at + len + 4;
                }
                int bpp = type == 0 || type == 3 ? 1 : type == 4 ? 2 : type == 2 ? 3 : type == 6 ? 4 : 0;
                if (w <= 0 || h <= 0 || bpp == 0 || (type == 3 && palette == null)) return false;
                int stride = w * bpp;
                var raw = new byte[h * (stride + 1)];
                idat.Position = 0;
                using (var zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.ReadExactly(raw, 0, raw.Length);
                var cur = new byte[stride];
                var prev = new byte[stride];
                var rgba = new byte[w * h * 4];
                for (int r = 0; r < h; r++)
                {
                    int f = raw[r * (stride + 1)];
                    for (int i = 0; i < stride; i++)
                    {
                        int x = raw[r * (stride + 1) + 1 + i];
                        int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                        if (f == 1) x += a;
                        else if (f == 2) x += b;
                        else if (f == 3) x += (a + b) / 2;
                        else if (f == 4)
                        {
                            int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c);
                            x += pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
                        }
                        cur[i] = (byte)x;
                    }
                    int o = (h - 1 - r) * w * 4;
                    for (int i = 0; i < w; i++, o += 4)
                    {
                        byte[] s = cur;
                        if (type == 6) { rgba[o] = s[i * 4]; rgba[o + 1] = s[i * 4 + 1]; rgba[o + 2] = s[i * 4 + 2]; rgba[o + 3] = s[i * 4 + 3]; }
                        else if (type == 2) { rgba[o] = s[i * 3]; rgba[o + 1] = s[i * 3 + 1]; rgba[o + 2] = s[i * 3 + 2]; rgba[o + 3] = 255; }
                        else if (type == 0) { rgba[o] = rgba[o + 1] = rgba[o + 2] = s[i]; rgba[o + 3] = 255; }
                        else if (type == 4) { rgba[o] = rgba[o + 1] = rgba[o + 2] = s[i * 2]; rgba[o + 3] = s[i * 2 + 1]; }
                        else
                        {
                            int k = s[i];
                            if (k * 3 + 2 < palette.Length) { rgba[o] = palette[k * 3]; rgba[o + 1] = palette[k * 3 + 1]; rgba[o + 2] = palette[k * 3 + 2]; }
                            rgba[o + 3] = alpha != null && k < alpha.Length ? alpha[k] : (byte)255;
                        }
                    }
                    var t = prev; prev = cur; cur = t;
                }
                tex.SetRawRGBA(w, h, rgba);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
