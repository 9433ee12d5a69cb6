/*
 * Builds a small game folder with the FormatBuilders helpers, scans it with the shipped archive
 * name list and checks the explorer's model layer on top of it. The tests cover the lazily
 * expanded archive tree, finding a mesh's textures, picking texture names from material
 * parameters, and saving settings. Scan serves the tree and chrbnd tests, while the map test
 * writes its own Data5 pair. Every scan writes to a new temporary folder, so tests don't see each
 * other's files.
 */
using System;
using System.IO;
using System.Linq;
using DarkSouls3.FileTypes;
using DarkSouls3.IO;
using DS3Explore.Config;
using DS3Explore.DS3Helpers;
using DS3Explore.Extensions;
using DS3Explore.Models;
using Xunit;
using static DS3Explore.Tests.FormatBuilders;
using Param = DS3Explore.DS3Helpers.MaterialParameterScanner.TextureParamType;

namespace DS3Explore.Tests
{
    public class ExplorerModelTests
    {
        /// <summary>
        /// Distinct payloads that begin with the DDS magic, so a test can tell which archive a
        /// found texture came from.
        /// </summary>
        static readonly byte[] DdsA = [.. "DDS |chr-texture"u8], DdsB = [.. "DDS |systex"u8];

        /// <summary>
        /// A game folder with Data1 (the systex TPF) and Data3 (a texbnd named in the shipped list,
        /// and an entry that the list does not name), scanned with the shipped list.
        /// </summary>
        static ArchiveBase[] Scan()
        {
            var dir = Path.Combine(Path.GetTempPath(), "ExplorerModelTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            RootPair(dir, "Data1", null, ("/other/systex.tpf.dcx".GetHash(), Dcx(Tpf(true, ("systex_b", DdsB)))));
            var texbnd = Bnd4((100, "N:\\chr\\c5180\\c5180.tpf", Tpf(true, ("c5180_a", DdsA))), (5, "N:\\chr\\c5180\\c5180.flver", DdsB));
            // 0xABCDEF01 matches no listed path, so the entry shows under its hash in hex,
            // ABCDEF01.
            RootPair(dir, "Data3", null, (0xABCDEF01, DdsB), ("/chr/c5180.texbnd.dcx".GetHash(), Dcx(texbnd)));
            // The result has one slot per DataN number and null where no pair exists, so Data3 is
            // archives[3].
            return ArchiveScanner.ScanRootArchives(dir, Path.Combine(AppContext.BaseDirectory, "ArchiveNames.txt"));
        }

        static string[] Names(System.Collections.IEnumerable models) => models.Cast<ArchiveModel>().Select(m => m.Name).ToArray();

        [Fact]
        public void Scan_BuildsTreeWithListedNames_AndExpandingReplacesPlaceholder()
        {
            var archives = Scan();
            Assert.Equal([false, true, false, true, false, false], archives.Select(a => a != null));

            var tree = ArchiveTreeModel.CreateTreeNodes(archives);
            Assert.Equal(["Data1", "Data3"], Names(tree.GetChildren(null)));
            var data3 = ((ArchiveTreeModel)tree).Root.Children[1];
            Assert.Equal(["/chr/c5180.texbnd.dcx", "ABCDEF01"], Names(data3.Children));
            var texbnd = data3.Children[0];
            var unnamed = data3.Children[1];
            Assert.Equal(VMDataType.Key_BND4, unnamed.DataType);
            Assert.False(tree.HasChildren(unnamed));
            // The texbnd is not opened yet: its only child is a placeholder, which the GetChildren
            // call below replaces with the real entries.
            Assert.True(texbnd.Children.Single().IsPlaceholderEntry);

            var inner = tree.GetChildren(texbnd).Cast<ArchiveModel>().ToArray();
            // The flver (ID 5) comes before the tpf (ID 100), the reverse of the order the entries
            // were written in.
            Assert.Equal(["N:\\chr\\c5180\\c5180.flver", "N:\\chr\\c5180\\c5180.tpf"], Names(inner));
            Assert.Equal([VMDataType.FLVER, VMDataType.TPF], inner.Select(m => m.DataType));
            Assert.Equal(100, inner[1].ID);
            Assert.False(tree.HasChildren(inner[0]));

            var texture = tree.GetChildren(inner[1]).Cast<ArchiveModel>().Single();
            Assert.Equal("c5180_a", texture.Name);
            Assert.Equal(DdsA.Length, texture.Size);
            Assert.True(texture.DataAccessPath.GetEntry(out var entry));
            Assert.Equal(DdsA, entry.GetSerializedBytes());
            // A second GetChildren returns the same model instance, so an expanded node keeps its
            // children.
            Assert.Same(tree.GetChildren(inner[1]).Cast<ArchiveModel>().Single(), texture);
        }

        [Theory]
        [InlineData("c5180_a", true)]
        [InlineData("systex_b", false)]
        [InlineData("c5180_missing", null)]
        public void MeshTextureLocator_ChrbndMesh_FindsTexbndThenSystex(string texture, bool? inTexbnd)
        {
            var archives = Scan();
            // Data3 holds no chrbnd; the expected bytes come from the c5180 texbnd for c5180_a,
            // from Data1's systex TPF for systex_b, and null for a name that neither holds.
            var mesh = new AccessPath(archives[3]);
            mesh.Add("/chr/c5180.chrbnd.dcx");
            mesh.Add(200);

            var bytes = new MeshTextureLocator(mesh, archives).Find(texture);

            Assert.Equal(inTexbnd == null ? null : inTexbnd.Value ? DdsA : DdsB, bytes);
        }

        [Theory]
        [InlineData("m38_00_magma_01_v", "/map/m38/m38_0001.tpf")]
        [InlineData("m41_00_m37_00_bldgA_pillar_03_a", "/map/m41/m41_0001.tpf")]
        public void MeshTextureLocator_MapbndMesh_FindsTextureInTheBhdOfItsRange(string texture, string bhd)
        {
            var dir = Path.Combine(Path.GetTempPath(), "ExplorerModelTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var (bhf, bdf) = Binder4("BHF4", (0, texture + ".tpf.dcx", Dcx(Tpf(true, (texture, DdsA)))));
            // Both files are hashed as the range path plus bhd or bdt, e.g. /map/m38/m38_0001.tpf
            // gives /map/m38/m38_0001.tpfbhd; the texture name's leading map, m38 or m41, selects
            // the range.
            RootPair(dir, "Data5", null, ((bhd + "bhd").GetHash(), bhf), ((bhd + "bdt").GetHash(), bdf));
            var archives = ArchiveScanner.ScanRootArchives(dir, Path.Combine(AppContext.BaseDirectory, "ArchiveNames.txt"));

            Assert.Equal(DdsA, new MeshTextureLocator(new AccessPath(archives[5]), archives).Find(texture));
        }

        /// <summary>
        /// The last two rows expect an empty result: a bump-map name asked for as diffuse, and the
        /// diffuse name in lower case, so matching is case-sensitive.
        /// </summary>
        [Theory]
        [InlineData("g_DiffuseTexture", Param.Diffuse, "c5180_a")]
        [InlineData("SAT_Equip_snp_Texture2D_4_NormalMap_0", Param.Bump, "c5180_a")]
        [InlineData("g_SpecularTexture", Param.Specular, "c5180_a")]
        [InlineData("g_BumpmapTexture", Param.Diffuse, "")]
        [InlineData("g_diffusetexture", Param.Diffuse, "")]
        public void MaterialParameterScanner_PicksTextureNameForItsType(string name, object type, string expected)
        {
            // The expected results show the directory and the .tga extension stripped, leaving
            // c5180_a.
            var param = new FLVER_MaterialParameter { Name = name, Value = "/tex/c5180/c5180_a.tga" };

            Assert.Equal(expected, new MaterialParameterScanner(param).FindParameterOfType((Param)type));
        }

        [Fact]
        public void Settings_DefaultWithoutFile_AndKeptBetweenRuns()
        {
            // Without the settings file beside the binaries, Load falls back to defaults, where
            // Skybox is false.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DS3Explore.settings.xml"));
            Assert.False(DarkSoulsConfigFormat.Load().Skybox);

            new DarkSoulsConfigFormat { Skybox = true, GameFolder = "/game", OutputFolder = "/out" }.Save();
            var loaded = DarkSoulsConfigFormat.Load();

            // CameraSpin was never set, so it keeps its default false through the save and the
            // load.
            Assert.Equal((false, true, "/game", "/out"), (loaded.CameraSpin, loaded.Skybox, loaded.GameFolder, loaded.OutputFolder));
        }
    }
}
