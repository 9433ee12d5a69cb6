/*
 * Holds fixed lists of material parameter names, grouped by texture kind: one list for diffuse or
 * albedo maps, one for bump or normal maps and one for specular or reflectance maps. Each list
 * starts with a generic name beginning with "g_". The longer names after it each join a prefix,
 * "_snp_Texture2D_", a number, a map name and a trailing number. The class only stores these
 * arrays and computes nothing.
 */
namespace DarkSouls3 {
    /// <summary>
    /// The fields are static readonly, which fixes only the array references. Any code can still
    /// overwrite elements, and every reader then sees that change.
    /// </summary>
    public static class MaterialConstants {
        /// <summary>
        /// Holds 25 names. The same prefix can appear more than once with different numbers, as
        /// with the two MultiBlend2_et1_mt1 names ending in AlbedoMap_0 and AlbedoMap_1, so a
        /// prefix alone does not pick one name.
        /// </summary>
        public static readonly string[] DiffuseParameterNames = {
            "g_DiffuseTexture",
            "FlowmapVertexOffset_snp_Texture2D_6_AlbedoMap_0",
            "SAT_MultiBlend2_BlendOpacity_Equip_Cm_snp_Texture2D_2_GSBlendMap_AlbedoMap_1",
            "C_ARSN_em_snp_Texture2D_5_AlbedoMap_0",
            "C_ARSN_cinder_snp_Texture2D_5_AlbedoMap_0",
            "C_ARSN_cinder_em_snp_Texture2D_5_AlbedoMap_0",
            "Veill_NoLight_snp_Texture2D_2_AlbedoMap_0",
            "MultiBlend2_et1_snp_Texture2D_1_GSBlendMap_AlbedoMap_0",
            "MultiBlend3_et1_snp_Texture2D_1_GSBlendMap_AlbedoMap_0",
            "MultiBlend3_et1_e_snp_Texture2D_1_GSBlendMap_AlbedoMap_0",
            "MultiBlend4_et1_snp_Texture2D_1_GSBlendMap_AlbedoMap_0",
            "BurnCloth_snp_Texture2D_5_AlbedoMap_0",
            "Fujir_Nolight_OpacityBlend_snp_Texture2D_1_GSBlendMap_AlbedoMap_0",
            "SAT_Equip_snp_Texture2D_5_AlbedoMap_0",
            "SAT_Equip_Veill_snp_Texture2D_5_Albedo_0",
            "SAT_Equip_em_snp_Texture2D_5_AlbedoMap_0",
            "SAT_Equip_SSS_snp_Texture2D_5_AlbedoMap_0",
            "SAT_HairIbl2_snp_Texture2D_0_AlbedoMap_0",
            "MultiBlend2_et1_p_snp_Texture2D_1_GSBlendMap_AlbedoMap_0",
            "MultiBlend2_et1_nolight_MultiBlendMask_snp_Texture2D_1_GSBlendMap_AlbedoMap_0",
            "MultiBlend4_et1_mt1_snp_Texture2D_17_GSBlendMap_AlbedoMap_0",
            "MultiBlend2_et1_mt1_snp_Texture2D_17_GSBlendMap_AlbedoMap_0",
            "MultiBlend2_et1_mt1_snp_Texture2D_16_GSBlendMap_AlbedoMap_1",
            "RecursiveCrystal_snp_Texture2D_2_AlbedoMap_0",
            "SAT_Equip_Df_snp_Texture2D_5_AlbedoMap_0"
        };

        /// <summary>
        /// Holds 23 names, so the lists differ in length and a position in one list does not line
        /// up with the same position in another. Crystal, for instance, appears here and in the
        /// specular list but not in the diffuse one.
        /// </summary>
        public static readonly string[] BumpParameterNames = {
            "g_BumpmapTexture",
            "FlowmapVertexOffset_snp_Texture2D_3_NormalMap_0",
            "SAT_MultiBlend2_BlendOpacity_Equip_Cm_snp_Texture2D_14_GSBlendMap_NormalMap_1",
            "C_ARSN_cinder_snp_Texture2D_4_NormalMap_0",
            "C_ARSN_cinder_em_snp_Texture2D_4_NormalMap_0",
            "Veill_NoLight_snp_Texture2D_1_NormalMap_0",
            "MultiBlend2_et1_snp_Texture2D_13_GSBlendMap_NormalMap_0",
            "MultiBlend3_et1_snp_Texture2D_13_GSBlendMap_NormalMap_0",
            "MultiBlend3_et1_e_snp_Texture2D_13_GSBlendMap_NormalMap_0",
            "MultiBlend4_et1_snp_Texture2D_13_GSBlendMap_NormalMap_0",
            "BurnCloth_snp_Texture2D_4_NormalMap_0",
            "Crystal_snp_Texture2D_0_GSBlendMap_NormalMap_0",
            "SAT_Equip_snp_Texture2D_4_NormalMap_0",
            "SAT_Equip_Veill_snp_Texture2D_4_NormalMap_0",
            "SAT_Equip_em_snp_Texture2D_4_NormalMap_0",
            "SAT_Equip_SSS_snp_Texture2D_4_NormalMap_0",
            "SAT_HairIbl2_snp_Texture2D_1_NormalMap_0",
            "MultiBlend2_et1_p_snp_Texture2D_13_GSBlendMap_NormalMap_0",
            "MultiBlend4_et1_mt1_snp_Texture2D_2_GSBlendMap_NormalMap_0",
            "MultiBlend2_et1_mt1_snp_Texture2D_2_GSBlendMap_NormalMap_0",
            "MultiBlend2_et1_mt1_snp_Texture2D_5_GSBlendMap_NormalMap_1",
            "RecursiveCrystal_snp_Texture2D_3_NormalMap_0",
            "SAT_Equip_Df_snp_Texture2D_4_NormalMap_0"
        };

        /// <summary>
        /// Holds 18 names, the shortest list, with no FlowmapVertexOffset, C_ARSN, Veill_NoLight or
        /// Fujir entry. All names but the first end in ReflectanceMap_0 or ReflectanceMap_1.
        /// </summary>
        public static readonly string[] SpecularParameterNames = {
            "g_SpecularTexture",
            "MultiBlend2_et1_snp_Texture2D_6_GSBlendMap_ReflectanceMap_1",
            "MultiBlend3_et1_snp_Texture2D_5_GSBlendMap_ReflectanceMap_0",
            "MultiBlend3_et1_e_snp_Texture2D_5_GSBlendMap_ReflectanceMap_0",
            "MultiBlend4_et1_snp_Texture2D_5_GSBlendMap_ReflectanceMap_0",
            "BurnCloth_snp_Texture2D_0_ReflectanceMap_0",
            "Crystal_snp_Texture2D_2_GSBlendMap_ReflectanceMap_0",
            "SAT_Equip_snp_Texture2D_3_ReflectanceMap_0",
            "SAT_Equip_Veill_snp_Texture2D_3_ReflectanceMap_0",
            "SAT_Equip_em_snp_Texture2D_3_ReflectanceMap_0",
            "SAT_Equip_SSS_snp_Texture2D_3_ReflectanceMap_0",
            "SAT_HairIbl2_snp_Texture2D_2_ReflectanceMap_0",
            "MultiBlend2_et1_p_snp_Texture2D_5_GSBlendMap_ReflectanceMap_0",
            "MultiBlend4_et1_mt1_snp_Texture2D_13_GSBlendMap_ReflectanceMap_0",
            "MultiBlend2_et1_mt1_snp_Texture2D_13_GSBlendMap_ReflectanceMap_0",
            "MultiBlend2_et1_mt1_snp_Texture2D_12_GSBlendMap_ReflectanceMap_1",
            "RecursiveCrystal_snp_Texture2D_1_ReflectanceMap_0",
            "SAT_Equip_Df_snp_Texture2D_3_ReflectanceMap_0"
        };
    }
}
