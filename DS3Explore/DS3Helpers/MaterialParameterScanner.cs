/*
 * Checks whether one FLVER material parameter is a diffuse, bump or specular texture slot and, if
 * it is, returns the texture's file name without directory or extension. Each scanner wraps the
 * single parameter given at construction. FindParameterOfType takes the name list for the
 * requested kind from MaterialConstants and compares the parameter's Name against each entry
 * exactly.
 */
using System.IO;
using DarkSouls3;
using DarkSouls3.FileTypes;
namespace DS3Explore.DS3Helpers
{
    class MaterialParameterScanner
    {
        internal enum TextureParamType
        {
            Diffuse,
            Bump,
            Specular
        }

        private readonly FLVER_MaterialParameter _mParam;

        internal MaterialParameterScanner(FLVER_MaterialParameter mParamToScan)
        {
            _mParam = mParamToScan;
        }

        internal string FindParameterOfType(TextureParamType paramType)
        {
            string[] paramNames = new string[0];

            switch (paramType)
            {
                case TextureParamType.Diffuse:
                    paramNames = MaterialConstants.DiffuseParameterNames;
                    break;
                case TextureParamType.Bump:
                    paramNames = MaterialConstants.BumpParameterNames;
                    break;
                case TextureParamType.Specular:
                    paramNames = MaterialConstants.SpecularParameterNames;
                    break;
            }
            for (int i = 0; i < paramNames.Length; i++)
            {
                if (_mParam.Name == paramNames[i])
                {
                    // Directory and extension are dropped, so a Value of "dir\\name.dds" returns
                    // "name".
                    return Path.GetFileNameWithoutExtension(_mParam.Value);
                }
            }
            // An empty string means no name matched, so callers test against string.Empty rather
            // than null.
            return string.Empty;
        }
    }
}
