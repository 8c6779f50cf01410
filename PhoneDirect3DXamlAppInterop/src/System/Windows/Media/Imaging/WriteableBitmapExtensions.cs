/*
 * WritePNG writes the pieces in the order the format requires: signature, header chunk, data
 * chunk, end chunk. WriteChunk frames each chunk, using WriteInteger for its big-endian numbers
 * and Crc for the checksum. Crc uses the table that MakeCrcTable builds once, when the class is
 * first used. The whole compressed image is held in memory before the data chunk goes out, because
 * a chunk's length must be written ahead of its data.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Writes a WriteableBitmap as a PNG file: 8 bits a channel, RGBA, not interlaced, each row
    /// stored unfiltered in one zlib IDAT chunk.
    /// More at http://www.libpng.org/pub/png/spec/1.2/PNG-Structure.html
    /// </summary>
    public static class WriteableBitmapExtensions
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static readonly uint[] CrcTable = MakeCrcTable();

        public static void WritePNG(this WriteableBitmap bitmap, Stream stream)
        {
            PngHeader header = new PngHeader();
            header.Width = bitmap.PixelWidth;
            header.Height = bitmap.PixelHeight;
            header.BitDepth = 8;
            header.ColorType = 6;
            header.CompressionMethod = 0;
            header.FilterMethod = 0;
            header.InterlaceMethod = 0;

            stream.Write(Signature, 0, Signature.Length);
            WriteHeaderChunk(stream, header);
            WriteDataChunk(stream, bitmap);
            WriteChunk(stream, PngChunkTypes.End, new byte[0]);
            // The stream is flushed but not closed; the caller keeps ownership of it.
            stream.Flush();
        }

        private static void WriteHeaderChunk(Stream stream, PngHeader header)
        {
            byte[] data = new byte[13];
            WriteInteger(data, 0, header.Width);
            WriteInteger(data, 4, header.Height);
            data[8] = header.BitDepth;
            data[9] = header.ColorType;
            data[10] = header.CompressionMethod;
            data[11] = header.FilterMethod;
            data[12] = header.InterlaceMethod;
            WriteChunk(stream, PngChunkTypes.Header, data);
        }

        private static void WriteDataChunk(Stream stream, WriteableBitmap bitmap)
        {
            MemoryStream compressed = new MemoryStream();
            // leaveOpen is true so that disposing zlib at the end of the using block writes the
            // final compressed bytes into compressed without closing it. ToArray must therefore
            // come after the block.
            using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                // Each row starts with its filter type, 0 (none).
                byte[] row = new byte[bitmap.PixelWidth * 4 + 1];
                // One row buffer is reused for every row. Its leading filter byte stays 0 and each
                // pixel takes 4 bytes, so a width of 3 gives 13 bytes.
                for (int y = 0; y < bitmap.PixelHeight; y++)
                {
                    for (int x = 0; x < bitmap.PixelWidth; x++)
                    {
                        int pixel = bitmap.Pixels[x + bitmap.PixelWidth * y];
                        // The top byte of each ARGB int is alpha; shifts of 16, 8 and 0 then pick
                        // red, green and blue for channels 0, 1 and 2.
                        int alpha = (pixel >> 24) & 0xFF;
                        for (int channel = 0; channel < 3; channel++)
                        {
                            // The bitmap's colours are premultiplied by alpha; PNG keeps them straight.
                            int value = (pixel >> (16 - 8 * channel)) & 0xFF;
                            // With alpha 128 and a premultiplied red of 64, 64 * 255 / 128 gives
                            // 127 (integer division). Min caps values larger than alpha, for
                            // example 200 at alpha 100 gives 510 and becomes 255, and alpha 0
                            // writes black so nothing is divided by zero.
                            row[1 + x * 4 + channel] = (byte)(alpha == 0 ? 0 : Math.Min(255, value * 255 / alpha));
                        }
                        row[1 + x * 4 + 3] = (byte)alpha;
                    }
                    zlib.Write(row, 0, row.Length);
                }
            }
            WriteChunk(stream, PngChunkTypes.Data, compressed.ToArray());
        }

        /// <summary>
        /// A chunk is its data length, its type, its data and the CRC of type and data.
        /// </summary>
        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            // Only the first 4 type bytes are written, and a shorter type makes the Write throw,
            // so chunk types must be four ASCII characters.
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            byte[] number = new byte[4];
            WriteInteger(number, 0, data.Length);
            stream.Write(number, 0, 4);
            stream.Write(typeBytes, 0, 4);
            stream.Write(data, 0, data.Length);
            // The CRC covers the type and the data but not the length. It starts from all ones and
            // is inverted at the end, and the uint is cast to int only to reuse WriteInteger.
            WriteInteger(number, 0, (int)(Crc(Crc(0xFFFFFFFF, typeBytes), data) ^ 0xFFFFFFFF));
            stream.Write(number, 0, 4);
        }

        /// <summary>
        /// Big-endian, most significant byte first: 300 becomes 00 00 01 2C.
        /// </summary>
        private static void WriteInteger(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint Crc(uint crc, byte[] data)
        {
            foreach (byte b in data)
            {
                // The table handles one byte per step: the low byte of crc XORed with the input
                // selects the entry, which is XORed with crc shifted right by 8.
                crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        private static uint[] MakeCrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    // 0xEDB88320 is the bit-reversed CRC-32 polynomial that PNG uses, so the table
                    // matches the right-shifting update in Crc.
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }
    }
}
