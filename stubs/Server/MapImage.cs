// Replacement of the app's map image server for local runs and tests: blank PNG images of the size
// a map URL asks for, written by a minimal PNG encoder.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

namespace ServerReplacement
{
    public static class MapImage
    {
        public const int max_side = 4096;

        static readonly uint[] crc_table = MakeCrcTable();

        /// <summary>
        /// Size asked by a map path: ".../styles/{style}/static/{lon},{lat},{zoom}/{w}x{h}.png" gives
        /// w by h; a tile ".../styles/{style}/{a}/{b}/{c}@2x.png" gives 512.
        /// Returns false when the path is not a map image path.
        /// </summary>
        public static bool TryParseSize(string path, out int width, out int height)
        {
            width = 0;
            height = 0;
            int styles = path.IndexOf("styles/", StringComparison.Ordinal);
            if (styles < 0 || !path.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                return false;
            string rest = path.Substring(styles + "styles/".Length);
            Match static_match = Regex.Match(rest, @"^[^/]+/static/[^/]+/(\d{1,5})x(\d{1,5})\.png$", RegexOptions.IgnoreCase);
            if (static_match.Success)
            {
                width = int.Parse(static_match.Groups[1].Value);
                height = int.Parse(static_match.Groups[2].Value);
            }
            else if (Regex.IsMatch(rest, @"^[^/]+/[^/]+/[^/]+/[^/]+@2x\.png$", RegexOptions.IgnoreCase))
                width = height = 512;
            else
                return false;
            return width >= 1 && height >= 1 && width <= max_side && height <= max_side;
        }

        /// <summary>
        /// An opaque RGB image of one colour (light grey by default).
        /// </summary>
        public static byte[] BlankPng(int width, int height, byte red = 230, byte green = 230, byte blue = 230)
        {
            // Each row is a filter byte (0, none) followed by the row's RGB triples.
            int row_length = 1 + width * 3;
            byte[] row = new byte[row_length];
            for (int x = 0; x < width; x++)
            {
                row[1 + x * 3] = red;
                row[2 + x * 3] = green;
                row[3 + x * 3] = blue;
            }

            MemoryStream compressed = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                for (int y = 0; y < height; y++)
                {
                    zlib.Write(row, 0, row_length);
                }
            }

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            // IHDR: width, height, bit depth 8, colour type 2 (RGB), deflate, filter 0, no interlace.
            byte[] header = new byte[13];
            BinaryPrimitives.WriteUInt32BigEndian(header, (uint)width);
            BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(4), (uint)height);
            header[8] = 8;
            header[9] = 2;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>
        /// A chunk: data length, type, data, and the CRC-32 of type and data (all big-endian).
        /// </summary>
        static void WriteChunk(Stream stream, string type, byte[] data)
        {
            byte[] chunk = new byte[12 + data.Length];
            BinaryPrimitives.WriteUInt32BigEndian(chunk, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            data.CopyTo(chunk, 8);
            BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(8 + data.Length), Crc32(chunk.AsSpan(4, 4 + data.Length)));
            stream.Write(chunk);
        }

        public static uint Crc32(ReadOnlySpan<byte> data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc = crc_table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFF;
        }

        static uint[] MakeCrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }
    }
}
