/*
 * Reads the FormatBuilders images back through the DarkSouls3 readers: TPF, BND4, nested BHF4/BDF4
 * pairs, encrypted BHD5 root pairs, AccessPath navigation, output path building, MSB and FLVER.
 * Root pairs go to a fresh temporary folder from NewDir; the other formats are read from buffers
 * or memory streams. Bytes reads an entry through WriteBytesToStream, so a test can turn
 * decompression or decryption off. GetSerializedBytes returns the fully decoded content.
 */
using System;
using System.IO;
using System.Linq;
using DarkSouls3.Exceptions;
using DarkSouls3.FileTypes;
using DarkSouls3.IO;
using Xunit;
using static DS3Explore.Tests.FormatBuilders;

namespace DS3Explore.Tests
{
    public class FormatTests
    {
        /// <summary>
        /// DdsA is 14 bytes, so a root pair pads it to 16.
        /// </summary>
        static readonly byte[] DdsA = [.. "DDS |a-texture"u8], DdsB = [.. "DDS |b"u8];

        static string NewDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "FormatTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static byte[] Bytes(ArchiveEntryBase entry, bool decompress = true, bool decrypt = true)
        {
            var ms = new MemoryStream();
            entry.WriteBytesToStream(ms, decompress, decrypt);
            return ms.ToArray();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Tpf_ReadsEntryNamesAndDdsBytes(bool unicode)
        {
            var tpf = TPF.FromBuffer(Tpf(unicode, ("tex_a", DdsA), ("tex_b", DdsB)));

            Assert.Equal(["tex_a", "tex_b"], tpf.Entries.Select(e => e.Name));
            Assert.Equal(DdsA, tpf[0].GetSerializedBytes());
            Assert.Equal(DdsB, tpf[1].GetSerializedBytes());
            // A TPF with no textures is just its 16-byte header and yields no entries.
            Assert.Empty(TPF.FromBuffer(Tpf(unicode)).Entries);
        }

        [Theory]
        [InlineData(0x30000)]
        [InlineData(0)]
        public void Tpf_WithBothOrNeitherNameEncodingThrows(int flags)
        {
            var bytes = Tpf(true, ("tex_a", DdsA));
            // Overwrites the encoding flag word: 0x30000 sets both encodings and 0 sets neither.
            BitConverter.GetBytes(flags).CopyTo(bytes, 12);
            Assert.Throws<FileFormatException>(() => TPF.FromBuffer(bytes));
        }

        [Fact]
        public void Bnd4_ReadsIdsNamesAndDecompressesDcxEntries()
        {
            var tpf = Tpf(true, ("tex_a", DdsA));
            var dcx = Dcx(tpf);
            var bnd = BND.FromStream(new MemoryStream(Bnd4((100, "a.tpf.dcx", dcx), (7, "b.txt", DdsB))), "x.bnd");

            Assert.Equal([100, 7], bnd.Entries.Select(e => e.ID));
            Assert.Equal(["a.tpf.dcx", "b.txt"], bnd.Entries.Select(e => e.Name));
            // Decoded bytes are the TPF inside the DCX; with decompression off the DCX comes back
            // as stored.
            Assert.Equal(tpf, bnd.Entries[0].GetSerializedBytes());
            Assert.Equal(dcx, Bytes(bnd.Entries[0], decompress: false));
            Assert.Equal(DdsB, bnd.Entries[1].GetSerializedBytes());

            var inner = Assert.IsType<TPF>(ArchiveBase.GetArchiveFromEntry(bnd.Entries[0]));
            Assert.Same(bnd, inner.RootArchive);
            Assert.Equal(DdsA, inner[0].GetSerializedBytes());
        }

        [Theory]
        [InlineData("m30_0000.tpfbhd", "m30_0000.tpfbdt")]
        [InlineData("map/m30_0000.tpfbhd.dcx", "map/m30_0000.tpfbdt")]
        [InlineData("M30_0000.TPFBHD", "M30_0000.TPFBDT")]
        public void NestedBhf4Pair_OpensFromItsSiblingData(string header, string data)
        {
            var (bhf, bdf) = Binder4("BHF4", (0, "tex_a.tpf.dcx", Dcx(Tpf(true, ("tex_a", DdsA)))), (1, "tex_b.tpf", Tpf(true, ("tex_b", DdsB))));
            // The header and data are side by side in an outer BND4; the rows cover a DCX-wrapped
            // header and upper-case names.
            var bnd = BND.FromStream(new MemoryStream(Bnd4((0, header, header.EndsWith(".dcx") ? Dcx(bhf) : bhf), (1, data, bdf))));

            var bhd = Assert.IsType<BHD>(ArchiveBase.GetArchiveFromEntry(bnd.Entries[0]));
            Assert.Equal(["tex_a.tpf.dcx", "tex_b.tpf"], bhd.Entries.Select(e => e.Name));
            // Opens tex_b before tex_a, so the entries are opened out of order.
            Assert.Equal(DdsB, ((TPF)ArchiveBase.GetArchiveFromEntry(bhd.Entries[1]))[0].GetSerializedBytes());
            Assert.Equal(DdsA, ((TPF)ArchiveBase.GetArchiveFromEntry(bhd.Entries[0]))[0].GetSerializedBytes());
        }

        [Theory]
        [InlineData("Data1", BHD.RootArchiveType.FFXBND)]
        [InlineData("Data3", BHD.RootArchiveType.CHRBND)]
        [InlineData("Data5", BHD.RootArchiveType.MAPBND)]
        [InlineData("Data0", BHD.RootArchiveType.Unknown)]
        public void RootBhd5Pair_NamesEntriesByHashAndDecryptsAesRanges(string name, BHD.RootArchiveType type)
        {
            var key = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            var plain = Enumerable.Range(0, 40).Select(i => (byte)i).ToArray();
            // Both entries use the key, so each has its first 16 bytes encrypted: the 40-byte
            // entry is padded to 48 and DdsA to 16.
            var bhd = BHD.FromFile(RootPair(NewDir(), name, key, (0xA1B2C3D4, plain), (0x1F, DdsA)));

            Assert.Equal(type, bhd.ArchiveType);
            // Entries with no listed path are named by their hash in eight upper-case hex digits,
            // so 0x1F becomes 0000001F.
            Assert.Equal(["A1B2C3D4", "0000001F"], bhd.Entries.Select(e => e.Name));
            Assert.Equal(plain, bhd.Entries[0].GetSerializedBytes());
            // Comes back as 14 bytes, not the padded 16, so the reader trims to the length stored
            // last in each record.
            Assert.Equal(DdsA, bhd.Entries[1].GetSerializedBytes());
            var stored = Bytes(bhd.Entries[0], decrypt: false);
            // With decryption off the first block differs, and everything after byte 16 is
            // unchanged.
            Assert.NotEqual(plain.Take(16), stored.Take(16));
            Assert.Equal(plain.Skip(16), stored.Skip(16));
        }

        static AccessPath PathInRoot(string steps)
        {
            // other.txt (ID 7) comes before c1000.tpf (ID 100), and tex_b before tex_a, so index
            // steps and name or ID steps land on different positions.
            var bnd = Dcx(Bnd4((7, "other.txt", DdsB), (100, "c1000.tpf", Tpf(true, ("tex_b", DdsB), ("tex_a", DdsA)))));
            var root = BHD.FromFile(RootPair(NewDir(), "Data3", null, (1, bnd)));
            // Hash 1 matches no listed path, so the entry is renamed here to let name steps find
            // it.
            root.Entries[0].Name = "/chr/c1000.chrbnd.dcx";
            var path = new AccessPath(root);
            foreach (var step in steps.Split('|'))
            {
                // #n adds an ID step, @n an index step through Add(n, false); anything else is a
                // name.
                if (step[0] == '#') path.Add(int.Parse(step[1..]));
                else if (step[0] == '@') path.Add(int.Parse(step[1..]), false);
                else path.Add(step);
            }
            return path;
        }

        [Theory]
        [InlineData("/chr/c1000.chrbnd.dcx|c1000.tpf|tex_a", true)]
        [InlineData("/CHR/c1000.chrbnd.dcx|#100|TEX_A", true)]
        [InlineData("@0|@1|@1", true)]
        [InlineData("/chr/c1000.chrbnd.dcx|#101|tex_a", false)]
        [InlineData("/chr/c1000.chrbnd.dcx|other.txt|tex_a", false)]
        public void AccessPath_FollowsNamesIdsAndIndexesThroughNestedArchives(string steps, bool found)
        {
            Assert.Equal(found, PathInRoot(steps).GetEntry(out var entry));
            Assert.Equal(found ? DdsA : null, entry?.GetSerializedBytes());
        }

        /// <summary>
        /// Only the last step shapes the result: the drive prefix and leading slash are dropped,
        /// .dcx is removed, an index becomes IndexN and an ID its number.
        /// </summary>
        [Theory]
        [InlineData(@"N:\FDP\data\tex_a.dds", "FDP/data/tex_a.dds")]
        [InlineData("/chr/c1000.chrbnd.dcx", "chr/c1000.chrbnd")]
        [InlineData("@1", "Index1")]
        [InlineData("#100", "100")]
        [InlineData(@"N:\..\..\escape.dds", null)]
        public void GetFileSystemFriendlyPath_StaysInsideTheOutputFolder(string last, string expected)
        {
            var dir = NewDir();
            var path = PathInRoot("/chr/c1000.chrbnd.dcx|" + last);
            if (expected == null)
            {
                Assert.Throws<IOException>(() => path.GetFileSystemFriendlyPath(dir));
                return;
            }
            var file = path.GetFileSystemFriendlyPath(dir);
            Assert.Equal(Path.Combine(dir, expected.Replace('/', Path.DirectorySeparatorChar)), file);
            // The call also creates the file's parent directory.
            Assert.True(Directory.Exists(Path.GetDirectoryName(file)));
        }

        static readonly string[] Sections = ["MODEL_PARAM_ST", "EVENT_PARAM_ST", "POINT_PARAM_ST", "ROUTE_PARAM_ST",
            "LAYER_PARAM_ST", "PARTS_PARAM_ST", "MAPSTUDIO_PARTS_POSE_ST", "MAPSTUDIO_BONE_NAME_STRING"];

        /// <summary>Section headers from 16, one part at 0x200 (strings at 0x2E0), names from 0x400.</summary>
        static byte[] Msb(int firstCount = 1, long lastNext = 0) => Build(w =>
        {
            w.Write("MSB "u8); w.Write(new byte[12]);
            long header = 16, str = 0x400;
            for (int k = 0; k < Sections.Length; k++)
            {
                // Each count includes the section name offset, so 1 means an empty section and 2
                // means one part.
                int n = k == 5 ? 2 : 1;
                w.Seek((int)header, SeekOrigin.Begin);
                w.Write(0); w.Write(k == 0 ? firstCount : n); w.Write(str);
                if (n == 2) w.Write(0x200L);
                // Each header is 16 bytes plus 8 per offset, so the first runs from 16 to 40.
                header += 16 + 8 * n;
                // The last header writes lastNext: 0 ends the chain, while 16 points back to the
                // first header.
                w.Write(k == 7 ? lastNext : header);
                w.Seek((int)str, SeekOrigin.Begin); w.Write(Str(Sections[k])); str = w.BaseStream.Position;
            }
            w.Seek(0x200, SeekOrigin.Begin);
            // 0xE0 and 0x100 are offsets from the part at 0x200 to its name at 0x2E0 and its sib
            // path at 0x300.
            foreach (var v in new[] { 0xE0, 0, 2, 0, 3, 0, 0x100, 0 }) w.Write(v);
            // The test reads translation from the first three floats and scale.z from the ninth.
            for (int i = 1; i <= 9; i++) w.Write((float)i);
            w.Seek(0x2E0, SeekOrigin.Begin); w.Write(Str("c1000_0000"));
            w.Seek(0x300, SeekOrigin.Begin); w.Write(Str(@"N:\sib\c1000.sib"));
        });

        [Fact]
        public void Msb_ReadsSectionsAndParts()
        {
            var msb = MSB.FromBuffer(Msb());

            Assert.Empty(msb.Models);
            var part = Assert.Single(msb.Parts);
            Assert.Equal(("c1000_0000", MSB_PartsParamSt.PartType.Entity, 3, @"N:\sib\c1000.sib"), (part.Name, part.Type, part.ModelIndex, part.SibFilename));
            Assert.Equal((1f, 2f, 3f, 9f), (part.Translation.x, part.Translation.y, part.Translation.z, part.Scale.z));
        }

        [Theory]
        [InlineData(1, 16L, "Loop")]
        [InlineData(0, 0L, "Entry Count")]
        [InlineData(1000, 0L, "Entry Count")]
        public void Msb_RejectsLoopsAndBadEntryCounts(int firstCount, long lastNext, string message)
        {
            // The first row loops the header chain; the other two end it normally but give the
            // first section 0 or 1000 entries.
            var e = Assert.Throws<FileFormatException>(() => MSB.FromBuffer(Msb(firstCount, lastNext)));
            Assert.Contains(message, e.Message);
        }

        [Fact]
        public void Flver_ReadsMaterialTextureParameters()
        {
            // One dummy, one material, one bone, then the two textures at 0x160; strings from 0x200.
            var flver = FLVER.FromBuffer(Build(w =>
            {
                w.Write("FLVER\0L\0"u8); w.Write(0x20014); w.Write(0L);
                foreach (var v in new[] { 1, 1, 1, 0, 0 }) w.Write(v);
                w.Seek(0x49, SeekOrigin.Begin); w.Write((byte)1);
                w.Seek(0x50, SeekOrigin.Begin); w.Write(0); w.Write(0); w.Write(2);
                // The material points at its name at 0x200 and its MTD at 0x210.
                w.Seek(0xC0, SeekOrigin.Begin); w.Write(0x200); w.Write(0x210); w.Write(2); w.Write(0);
                // Each texture record gives its path offset, then its parameter name offset, as
                // the assertion pairs 0x240 with 0x280.
                w.Seek(0x160, SeekOrigin.Begin); w.Write(0x240); w.Write(0x280);
                w.Seek(0x180, SeekOrigin.Begin); w.Write(0x2C0); w.Write(0x300);
                foreach (var (pos, s) in new[] { (0x200, "mat"), (0x210, "C[A].mtd"), (0x240, @"N:\tex\c1000_a.tif"),
                    (0x280, "g_DiffuseTexture"), (0x2C0, @"N:\tex\c1000_n.tif"), (0x300, "g_BumpmapTexture") })
                {
                    w.Seek(pos, SeekOrigin.Begin); w.Write(Str(s));
                }
            }));

            var material = Assert.Single(flver.Materials);
            Assert.Equal(("mat", "C[A].mtd"), (material.Name, material.MTD));
            Assert.Equal([("g_DiffuseTexture", @"N:\tex\c1000_a.tif"), ("g_BumpmapTexture", @"N:\tex\c1000_n.tif")],
                material.Parameters.Select(p => (p.Name, p.Value)));
        }
    }
}
