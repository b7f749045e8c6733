// Stand-in for the engine's PNG encoding and decoding behind Texture2D (not an engine API): a small PNG codec on DeflateStream.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    // Pixels are RGBA bytes with row 0 at the bottom, as in a texture; a PNG stores the top row first.
    internal static class Png
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] crcTable;

        public static byte[] Encode(int width, int height, Color32[] pixels)
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    raw.WriteByte(c.r);
                    raw.WriteByte(c.g);
                    raw.WriteByte(c.b);
                    raw.WriteByte(c.a);
                }
            }
            byte[] data = raw.ToArray();
            var zlib = new MemoryStream();
            zlib.WriteByte(0x78);
            zlib.WriteByte(0x9C);
            using (var deflate = new DeflateStream(zlib, CompressionLevel.Optimal, true)) deflate.Write(data, 0, data.Length);
            WriteUInt(zlib, Adler32(data));

            var png = new MemoryStream();
            png.Write(Signature, 0, Signature.Length);
            var header = new MemoryStream();
            WriteUInt(header, (uint)width);
            WriteUInt(header, (uint)height);
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", zlib.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // Non-interlaced PNGs of 8 or 16 bits per sample, any colour type; null for anything else.
        public static Color32[] Decode(byte[] file, out int width, out int height)
        {
            width = height = 0;
            if (file == null || file.Length < 8) return null;
            for (int i = 0; i < 8; i++)
                if (file[i] != Signature[i]) return null;
            int depth = 0, colorType = 0, interlace = 0;
            byte[] palette = new byte[0], alphas = new byte[0];
            var idat = new MemoryStream();
            for (int pos = 8; pos + 8 <= file.Length;)
            {
                int length = (int)ReadUInt(file, pos);
                string type = Encoding.ASCII.GetString(file, pos + 4, 4);
                int start = pos + 8;
                if (length < 0 || start + length > file.Length) return null;
                if (type == "IHDR")
                {
                    width = (int)ReadUInt(file, start);
                    height = (int)ReadUInt(file, start + 4);
                    depth = file[start + 8];
                    colorType = file[start + 9];
                    interlace = file[start + 12];
                }
                else if (type == "PLTE") palette = Slice(file, start, length);
                else if (type == "tRNS") alphas = Slice(file, start, length);
                else if (type == "IDAT") idat.Write(file, start, length);
                else if (type == "IEND") break;
                pos = start + length + 4;
            }
            int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 3 ? 1 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
            // Interlaced images and samples under 8 bits give null here, while Unity's LoadImage
            // reads such PNGs.
            if (width <= 0 || height <= 0 || channels == 0 || interlace != 0 || (depth != 8 && depth != 16) || (colorType == 3 && depth != 8) || idat.Length < 6) return null;

            int bpp = channels * depth / 8;
            int stride = width * bpp;
            var raw = new byte[(stride + 1) * height];
            try
            {
                var zlib = new MemoryStream(idat.ToArray(), 2, (int)idat.Length - 2);
                using (var inflate = new DeflateStream(zlib, CompressionMode.Decompress))
                    for (int read = 0, n; read < raw.Length; read += n)
                        if ((n = inflate.Read(raw, read, raw.Length - read)) == 0) return null;
            }
            catch (InvalidDataException) { return null; }

            var pixels = new Color32[width * height];
            var prev = new byte[stride];
            var line = new byte[stride];
            for (int row = 0; row < height; row++)
            {
                int filter = raw[row * (stride + 1)];
                Buffer.BlockCopy(raw, row * (stride + 1) + 1, line, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? line[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    int add;
                    switch (filter)
                    {
                        case 0: add = 0; break;
                        case 1: add = a; break;
                        case 2: add = b; break;
                        case 3: add = (a + b) / 2; break;
                        case 4: add = Paeth(a, b, c); break;
                        default: return null;
                    }
                    line[i] = (byte)(line[i] + add);
                }
                int y = height - 1 - row;
                for (int x = 0; x < width; x++)
                {
                    int o = x * bpp, step = depth / 8;
                    byte s0 = line[o], s1 = channels > 1 ? line[o + step] : (byte)0, s2 = channels > 2 ? line[o + 2 * step] : (byte)0, s3 = channels > 3 ? line[o + 3 * step] : (byte)0;
                    Color32 p;
                    switch (colorType)
                    {
                        case 0: p = new Color32(s0, s0, s0, 255); break;
                        case 2: p = new Color32(s0, s1, s2, 255); break;
                        case 3:
                            p = s0 * 3 + 2 < palette.Length ? new Color32(palette[s0 * 3], palette[s0 * 3 + 1], palette[s0 * 3 + 2], 255) : new Color32(0, 0, 0, 255);
                            if (s0 < alphas.Length) p.a = alphas[s0];
                            break;
                        case 4: p = new Color32(s0, s0, s0, s1); break;
                        default: p = new Color32(s0, s1, s2, s3); break;
                    }
                    pixels[y * width + x] = p;
                }
                byte[] t = prev;
                prev = line;
                line = t;
            }
            return pixels;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        static byte[] Slice(byte[] data, int start, int length)
        {
            var slice = new byte[length];
            Buffer.BlockCopy(data, start, slice, 0, length);
            return slice;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            WriteUInt(s, (uint)data.Length);
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = Crc32(Crc32(0xFFFFFFFF, typeBytes), data) ^ 0xFFFFFFFF;
            WriteUInt(s, crc);
        }

        static void WriteUInt(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24));
            s.WriteByte((byte)(v >> 16));
            s.WriteByte((byte)(v >> 8));
            s.WriteByte((byte)v);
        }

        static uint ReadUInt(byte[] d, int i) { return (uint)(d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3]); }

        static uint Crc32(uint crc, byte[] data)
        {
            if (crcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                crcTable = table;
            }
            foreach (byte b in data) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        static uint Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            foreach (byte d in data)
            {
                a = (a + d) % 65521;
                b = (b + a) % 65521;
            }
            return b << 16 | a;
        }
    }
}
