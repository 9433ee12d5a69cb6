/*
 * Writes minimal byte images of the game's containers (TPF, BND4 or BHF4 with its BDF4, DCX, and
 * the BHD5/BDT root pair) so that the reader tests can parse known contents. Build runs a writer
 * delegate over a memory stream and returns the bytes, and every builder goes through it; Str
 * supplies the null-terminated names they store. The builders nest: a TPF can be compressed into a
 * DCX, placed in a BND4 and stored in a root pair.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DS3Explore.Tests
{
    /// <summary>
    /// Writes tiny files in the game's formats for the format tests.
    /// </summary>
    internal static class FormatBuilders
    {
        internal static byte[] Build(Action<BinaryWriter> write)
        {
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms)) write(w);
            return ms.ToArray();
        }

        /// <summary>
        /// UTF-16 takes two bytes per character plus a two-byte terminator, so tex_a is 12 bytes;
        /// in ASCII it is 6.
        /// </summary>
        internal static byte[] Str(string s, bool unicode = true) =>
            (unicode ? Encoding.Unicode : Encoding.ASCII).GetBytes(s + "\0");

        /// <summary>TPF: 16-byte header, 20-byte records, names, then the data.</summary>
        internal static byte[] Tpf(bool unicode, params (string Name, byte[] Data)[] tex)
        {
            var names = tex.Select(t => Str(t.Name, unicode)).ToArray();
            // For Unicode names tex_a and tex_b, the names start at 16 + 2 × 20 = 56 and the data
            // at 56 + 24 = 80.
            int namePos = 16 + 20 * tex.Length, dataPos = namePos + names.Sum(n => n.Length);
            return Build(w =>
            {
                // The flag word at offset 12 selects the name encoding; the tests overwrite it
                // there to make it invalid.
                w.Write("TPF\0"u8); w.Write(tex.Sum(t => t.Data.Length)); w.Write(tex.Length); w.Write(unicode ? 0x10000 : 0x20000);
                for (int i = 0, n = namePos, d = dataPos; i < tex.Length; n += names[i].Length, d += tex[i++].Data.Length)
                {
                    // Data offset, data size and name offset, with zeros filling the rest of the
                    // 20-byte record.
                    w.Write(d); w.Write(tex[i].Data.Length); w.Write(0); w.Write(n); w.Write(0);
                }
                foreach (var n in names) w.Write(n);
                foreach (var t in tex) w.Write(t.Data);
            });
        }

        /// <summary>
        /// BND4 (data after the names) or BHF4 (data in the returned BDF4, after its 0x30 header).
        /// Format 0x74: IDs, names, both sizes, 4-byte offsets; 0x24-byte records.
        /// </summary>
        internal static (byte[] Header, byte[] Data) Binder4(string sig, params (int Id, string Name, byte[] Data)[] e)
        {
            var names = e.Select(x => Str(x.Name)).ToArray();
            // BND4 data follows the names in the same file; BHF4 offsets point into the BDF4 just
            // past its 0x30-byte header. For one entry named a.tpf.dcx, the names start at 0x40 +
            // 0x24 = 100 and the data at 100 + 20 = 120.
            int namePos = 0x40 + 0x24 * e.Length, dataPos = sig == "BND4" ? namePos + names.Sum(n => n.Length) : 0x30;
            var data = e.SelectMany(x => x.Data).ToArray();
            var header = Build(w =>
            {
                w.Write(Encoding.ASCII.GetBytes(sig)); w.Write(0); w.Write(0); w.Write(e.Length);
                w.Write(0x40L); w.Write("07D7R6\0\0"u8); w.Write(0x24L); w.Write(0L);
                w.Write((byte)1); w.Write((byte)0x74); w.Write((short)0); w.Write(0); w.Write(0L);
                for (int i = 0, n = namePos, d = dataPos; i < e.Length; n += names[i].Length, d += e[i++].Data.Length)
                {
                    // Both sizes are the same, as nothing is compressed; with the ints around them
                    // each record is 0x24 bytes.
                    w.Write(0x40); w.Write(-1); w.Write((long)e[i].Data.Length); w.Write((long)e[i].Data.Length);
                    w.Write(d); w.Write(e[i].Id); w.Write(n);
                }
                foreach (var n in names) w.Write(n);
                if (sig == "BND4") w.Write(data);
            });
            // The BDF4 is always built, but Bnd4 keeps only the header.
            return (header, Build(w => { w.Write("BDF4"u8); w.Write(new byte[0x2C]); w.Write(data); }));
        }

        internal static byte[] Bnd4(params (int Id, string Name, byte[] Data)[] e) => Binder4("BND4", e).Header;

        /// <summary>DCX in its DFLT form: big-endian header, then a zlib stream.</summary>
        internal static byte[] Dcx(byte[] data)
        {
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal)) zs.Write(data);
            var zlib = z.ToArray();
            int[] head = [0x10000, 0x18, 0x24, 0x44, 0x4C];
            return Build(w =>
            {
                // BinaryWriter writes little-endian, so reversing each int first puts it on disk
                // big-endian.
                void Be(int v) { w.Write(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(v)); }
                w.Write("DCX\0"u8); foreach (var v in head) Be(v);
                w.Write("DCS\0"u8); Be(data.Length); Be(zlib.Length);
                w.Write("DCP\0DFLT"u8); Be(0x20); Be(0x09000000); Be(0); Be(0); Be(0); Be(0x00010100);
                w.Write("DCA\0"u8); Be(8); w.Write(zlib);
            });
        }

        /// <summary>
        /// Writes name.bhd (BHD5, one bucket) and name.bdt. With a key, the first 16 bytes of each
        /// entry are stored AES-encrypted and the entry names that range.
        /// </summary>
        internal static string RootPair(string dir, string name, byte[] key, params (uint Hash, byte[] Data)[] e)
        {
            // Pads each entry to a multiple of 16: 40 bytes gain 8, and the outer % 16 keeps an
            // aligned entry from gaining 16.
            var padded = e.Select(x => x.Data.Concat(new byte[(16 - x.Data.Length % 16) % 16]).ToArray()).ToArray();
            if (key != null)
            {
                using var aes = Aes.Create();
                aes.Key = key;
                // Only the first 16-byte block of each entry is encrypted, matching the single
                // range that each key record declares.
                foreach (var p in padded) aes.EncryptEcb(p.AsSpan(0, 16), PaddingMode.None).CopyTo(p, 0);
            }
            // The BDT header is 16 bytes, which is why the offset d below starts at 16.
            File.WriteAllBytes(Path.Combine(dir, name + ".bdt"), Build(w => { w.Write("BDF307D7R6\0\0"u8); w.Write(0); foreach (var p in padded) w.Write(p); }));
            int keys = 0x24 + 0x28 * e.Length;
            var bhd = Path.Combine(dir, name + ".bhd");
            File.WriteAllBytes(bhd, Build(w =>
            {
                // These six ints make the header 0x1C bytes long; the next two give the entry
                // count and 0x24, where the 0x28-byte records begin.
                w.Write("BHD5"u8); w.Write(0xFF); w.Write(1); w.Write(0); w.Write(1); w.Write(0x1C); w.Write(0);
                w.Write(e.Length); w.Write(0x24);
                for (int i = 0, d = 16; i < e.Length; d += padded[i++].Length)
                {
                    w.Write(e[i].Hash); w.Write(padded[i].Length); w.Write((long)d); w.Write(0L);
                    // Holds 0 without a key, or else the i-th 36-byte key record after all entry
                    // records; with two entries keys = 0x24 + 0x50 = 0x74, and the second record
                    // sits at 0x98.
                    w.Write(key == null ? 0L : keys + i * 36L); w.Write((long)e[i].Data.Length);
                }
                for (int i = 0; key != null && i < e.Length; i++)
                {
                    // The 16-byte key, then one range from 0 to 16, the block encrypted above.
                    w.Write(key); w.Write(1); w.Write(0L); w.Write(16L);
                }
            }));
            return bhd;
        }
    }
}
