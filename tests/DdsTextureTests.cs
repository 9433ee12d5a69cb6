/*
 * Builds tiny DDS files, writes them to temporary paths and checks that the codec's plain and
 * inverting load functions decode every mip level and apply each texture type's colour rule. Dds
 * produces the bytes and WriteDds puts them on disk. Each test deletes the file right after
 * loading, before it asserts. Errors arrive through the callback that each load function takes, so
 * a test can check both the returned texture and the reported message.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Type = Codec_DDSDLL.TextureType;

namespace DS3Explore.Tests
{
    public class DdsTextureTests
    {
        // A DDS file with a full mip chain: uncompressed 32-bit BGRA (4x4: 3 levels) or BC1 (8x8: 4 levels).
        static byte[] Dds(bool bc1)
        {
            // Edge of mip level 0: 8 halves to 4, 2, 1 for four levels and 4 to 2, 1 for three,
            // matching the counts written at offset 28.
            int size = bc1 ? 8 : 4;
            // The 128-byte header is the 4-byte magic plus the 124-byte size written at offset 4;
            // fields not set below stay zero.
            byte[] bytes = new byte[128];
            void Put(int at, uint value) => BitConverter.GetBytes(value).CopyTo(bytes, at);
            Put(0, 0x20534444); // "DDS "
            Put(4, 124);
            Put(8, 0x21007);
            Put(12, (uint)size);
            Put(16, (uint)size);
            Put(28, bc1 ? 4u : 3u);
            Put(76, 32);
            if (bc1)
            {
                Put(80, 4);
                Put(84, 0x31545844); // "DXT1"
            }
            else
            {
                Put(80, 0x41);
                Put(88, 32);
                // With these masks each pixel is stored blue, green, red, alpha, so the bytes {30,
                // 20, 10, 40} below decode to r10 g20 b30 a40.
                Put(92, 0xFF0000);
                Put(96, 0xFF00);
                Put(100, 0xFF);
                Put(104, 0xFF000000);
            }
            Put(108, 0x401008);
            // BC1: 7 blocks (4 + 1 + 1 + 1) of pure red; uncompressed: 21 pixels (16 + 4 + 1) of r10 g20 b30 a40.
            byte[] data = bc1
                ? Enumerable.Repeat(new byte[] { 0, 0xF8, 0, 0xF8, 0, 0, 0, 0 }, 7).SelectMany(b => b).ToArray()
                : Enumerable.Repeat(new byte[] { 30, 20, 10, 40 }, 21).SelectMany(b => b).ToArray();
            // The level data follows the header directly: 84 bytes (21 pixels × 4) uncompressed,
            // or 56 bytes (7 blocks × 8) for BC1.
            return bytes.Concat(data).ToArray();
        }

        static string WriteDds(bool bc1)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dds");
            File.WriteAllBytes(path, Dds(bc1));
            return path;
        }

        /// <summary>
        /// Each row gives the colour that every pixel must have on every level; rows that differ
        /// only in invert expect different colours for the same type.
        /// </summary>
        [Theory]
        [InlineData(false, Type.Diffuse, false, 10, 20, 30, 40)]
        [InlineData(false, Type.NormalMap, false, 10, 10, 0, 255)]
        [InlineData(false, Type.SpecularMap, false, 51, 51, 51, 10)]
        [InlineData(false, Type.NormalMap, true, 235, 235, 235, 10)]
        [InlineData(false, Type.SpecularMap, true, 204, 204, 204, 10)]
        [InlineData(true, Type.Diffuse, false, 255, 0, 0, 255)]
        [InlineData(true, Type.NormalMap, true, 255, 255, 255, 255)]
        public void LoadDDS_Texture2D_AppliesTheTypesRuleToEveryMipLevel(bool bc1, Type type, bool invert, int r, int g, int b, int a)
        {
            string path = WriteDds(bc1);
            string error = null;
            Texture2D tex = invert
                ? Codec_DDSDLL.LoadDDS_Texture2D_Invert(path, type, e => error = e)
                : Codec_DDSDLL.LoadDDS_Texture2D(path, type, e => error = e);
            File.Delete(path);

            Assert.Null(error);
            int size = bc1 ? 8 : 4;
            Assert.Equal((size, size), (tex.width, tex.height));
            // Stops once the edge shifts to zero, so an edge of 4 checks levels 0 to 2 and an edge
            // of 8 checks levels 0 to 3.
            for (int level = 0; size >> level > 0; level++)
            {
                Color32[] pixels = tex.GetPixels32(level);
                Assert.Equal((size >> level) * (size >> level), pixels.Length);
                Assert.All(pixels, c => Assert.Equal((r, g, b, a), (c.r, c.g, c.b, c.a)));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LoadDDS_Texture2D_MissingFile_ReportsErrorAndReturnsNull(bool invert)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dds");
            string error = null;
            Texture2D tex = invert
                ? Codec_DDSDLL.LoadDDS_Texture2D_Invert(path, Type.Diffuse, e => error = e)
                : Codec_DDSDLL.LoadDDS_Texture2D(path, Type.Diffuse, e => error = e);

            Assert.Null(tex);
            // The message must contain the path that failed, not just report a failure.
            Assert.Contains(path, error);
        }

        [Fact]
        public void LoadDDS_Texture2D_UndecodableBytes_ReportsError()
        {
            string error = null;
            // Four bytes cannot hold a DDS header; this uses the byte-array overload and only
            // checks that the callback fired.
            Codec_DDSDLL.LoadDDS_Texture2D(new byte[] { 1, 2, 3, 4 }, Type.NormalMap, e => error = e);

            Assert.NotNull(error);
        }
    }
}
