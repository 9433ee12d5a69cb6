using System.IO;
using System.Text;
using DarkSouls3.Exceptions;
using DarkSouls3.Extensions;

namespace DarkSouls3.FileTypes
{
    /// <summary>
    /// The materials of a FLVER2 model and their texture parameters; the rest of the model is not
    /// read.
    /// </summary>
    public class FLVER : Deserializable<FLVER>
    {
        public const string Extension = ".flver";
        internal static readonly byte[] Signature = new ASCIIEncoding().GetBytes("FLVER\0");

        public FLVER_Material[] Materials;

        /// <summary>
        /// The header gives the counts at 0x14 (dummies, materials, bones, meshes, vertex buffers),
        /// 0x50 (face sets, buffer layouts, textures) and the unicode flag at 0x49. From 0x80 the
        /// records follow one another: dummies (0x40 bytes each), materials (0x20), bones (0x80),
        /// meshes (0x30), face sets (0x20), vertex buffers (0x20), buffer layouts (0x10) and
        /// textures (0x20). A material names its first texture and their count; a texture gives the
        /// offsets of its path and of its type, the parameter's name.
        /// </summary>
        protected override void Deserialize(BinaryReader reader)
        {
            var rootPos = reader.BaseStream.Position;
            if (Encoding.ASCII.GetString(reader.ReadBytes(Signature.Length)) != Encoding.ASCII.GetString(Signature))
            {
                throw new FileFormatException("Invalid FLVER Signature");
            }

            reader.BaseStream.Position = rootPos + 0x14;
            int dummyCount = reader.ReadInt32();
            int materialCount = reader.ReadInt32();
            int boneCount = reader.ReadInt32();
            int meshCount = reader.ReadInt32();
            int vertexBufferCount = reader.ReadInt32();
            reader.BaseStream.Position = rootPos + 0x49;
            bool unicode = reader.ReadBoolean();
            reader.BaseStream.Position = rootPos + 0x50;
            int faceSetCount = reader.ReadInt32();
            int bufferLayoutCount = reader.ReadInt32();

            long materialsPos = rootPos + 0x80 + dummyCount * 0x40;
            long texturesPos = materialsPos + materialCount * 0x20 + boneCount * 0x80 + meshCount * 0x30
                + faceSetCount * 0x20 + vertexBufferCount * 0x20 + bufferLayoutCount * 0x10;

            Materials = new FLVER_Material[materialCount];
            for (int i = 0; i < materialCount; i++)
            {
                reader.BaseStream.Position = materialsPos + i * 0x20;
                var material = new FLVER_Material();
                material.Name = reader.ReadStrAt(rootPos + reader.ReadInt32(), unicode);
                material.MTD = reader.ReadStrAt(rootPos + reader.ReadInt32(), unicode);
                material.Parameters = new FLVER_MaterialParameter[reader.ReadInt32()];
                int textureIndex = reader.ReadInt32();
                for (int t = 0; t < material.Parameters.Length; t++)
                {
                    reader.BaseStream.Position = texturesPos + (textureIndex + t) * 0x20;
                    var parameter = new FLVER_MaterialParameter();
                    parameter.Value = reader.ReadStrAt(rootPos + reader.ReadInt32(), unicode);
                    parameter.Name = reader.ReadStrAt(rootPos + reader.ReadInt32(), unicode);
                    material.Parameters[t] = parameter;
                }
                Materials[i] = material;
            }
        }
    }

    /// <summary>
    /// A material: its name, its material definition file (MTD) and its texture parameters.
    /// </summary>
    public class FLVER_Material
    {
        public string Name;
        public string MTD;
        public FLVER_MaterialParameter[] Parameters;
    }

    /// <summary>
    /// One texture of a material: Name the parameter (for example g_DiffuseTexture), Value the
    /// texture's path.
    /// </summary>
    public class FLVER_MaterialParameter
    {
        public string Name;
        public string Value;
    }
}
