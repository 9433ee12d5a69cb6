using System;
using System.Collections.Generic;
using System.Linq;
using DarkSouls3.FileTypes;
using DarkSouls3.IO;
using DS3Explore.Extensions;

namespace DS3Explore.DS3Helpers
{
	/// <summary>
	/// Builds an ordered list of candidate access paths for a texture a mesh references, based on
	/// which kind of root archive the mesh came from, and returns the bytes of the first one that
	/// resolves.
	/// </summary>
	internal class MeshTextureLocator
	{
		#region - Private Fields -

		private readonly AccessPath _accessPath;
		/// <summary>
		/// Indexed by fixed position: 1 holds the systex and common effects archives, 2 parts, 3
		/// chr, 4 obj, 5 map texture BHDs. The array must have at least six elements or some
		/// lookups throw.
		/// </summary>
		private ArchiveBase[] _rootArchives;

		#endregion

		#region - Constructors -

		internal MeshTextureLocator(AccessPath meshAccessPath, ArchiveBase[] rootArchives)
		{
			_accessPath = meshAccessPath;
			_rootArchives = rootArchives;
		}

		#endregion

		#region - Public Internal Methods -

		/// <summary>
		/// Returns null when no candidate resolves, including for every mesh whose root archive
		/// type is not recognised.
		/// </summary>
		internal byte[] Find(string textureName)
		{
			// Determine what type of archive we're dealing with
			AccessPath[] prioritizedPaths;
			AutoDetectType type = GetAutoDetectType();
			switch (type)
			{
				case AutoDetectType.FFXBND:
					prioritizedPaths = GeneratePrioritizedAccessPaths_FFXBND(textureName);
					break;

				case AutoDetectType.PARTSBND:
					prioritizedPaths = GeneratePrioritizedAccessPaths_PARTSBND(textureName);
					break;

				case AutoDetectType.CHRBND:
					prioritizedPaths = GeneratePrioritizedAccessPaths_CHRBND(textureName);
					break;

				case AutoDetectType.OBJBND:
					prioritizedPaths = GeneratePrioritizedAccessPaths_OBJBND(textureName);
					break;

				case AutoDetectType.MAPBND:
					prioritizedPaths = GeneratePrioritizedAccessPaths_MAPBND(textureName);
					break;

				case AutoDetectType.Unknown:
					prioritizedPaths = new AccessPath[0];
					break;

				default:
					// Only reached if a new AutoDetectType value is added without a matching case
					// here.
					throw new ArgumentOutOfRangeException();
			}

			// Loop over the paths and return the data of the first one that resolves to an entry
			foreach (AccessPath path in prioritizedPaths)
			{
				ArchiveEntryBase entry;
				bool valid = path.GetEntry(out entry);
				if (valid)
				{
					return entry.GetSerializedBytes();
				}
			}

			// No access paths could get us the valid file. Return null, and have the method that called us decide how to continue without the texture.
			return null;
		}

		#endregion

		#region - Private Internal Methods -

		/// <summary>
		/// Only BHD root archives map to a known type; any other root archive, or an unlisted BHD
		/// type, yields Unknown.
		/// </summary>
		private AutoDetectType GetAutoDetectType()
		{
			if (_accessPath.RootArchive is BHD)
			{
				BHD bhdRootArchive = _accessPath.RootArchive as BHD;
				switch (bhdRootArchive.ArchiveType)
				{
					case BHD.RootArchiveType.FFXBND:
						return AutoDetectType.FFXBND;

					case BHD.RootArchiveType.PARTSBND:
						return AutoDetectType.PARTSBND;

					case BHD.RootArchiveType.CHRBND:
						return AutoDetectType.CHRBND;

					case BHD.RootArchiveType.OBJBND:
						return AutoDetectType.OBJBND;

					case BHD.RootArchiveType.MAPBND:
						return AutoDetectType.MAPBND;

					default:
						break;
				}
			}

			return AutoDetectType.Unknown;
		}

		#endregion

		#region - Prioritized AccessPaths for each archive type -

		private AccessPath[] GeneratePrioritizedAccessPaths_FFXBND(string textureName)
		{
			// Step 1: Put together a new list which will have all of the AccessPaths we can follow to try and locate the texture contained within the FFXBND.
			List<AccessPath> res = new List<AccessPath>();

			// Step 2: If we recognize a specific edge case, add that path first so it has the highest priority.
			AccessPath specialExceptionAccessPath = GenerateSpecificExceptionAccessPath_FFXBND(textureName);
			if (specialExceptionAccessPath != null) res.Add(specialExceptionAccessPath);

			// Step 3: Look for a TPF named after the texture inside the same FFXBND.
			string offsetFile = $"N:\\FDP\\data\\INTERROOT_win64\\sfx\\tex\\{textureName}.tpf";
			AccessPath firstAccessPath = new AccessPath(_accessPath.RootArchive);
			firstAccessPath.Add(_accessPath.GetNameAt(0));
			firstAccessPath.Add(offsetFile);
			// Entry 0 without the flag used for the 100 lookups, unlike the other archive types.
			firstAccessPath.Add(0, false);
			res.Add(firstAccessPath);

			// Step 4: Look for the same TPF inside the common effects resource FFXBND.
			string offsetFile2 = $"N:\\FDP\\data\\INTERROOT_win64\\sfx\\tex\\{textureName}.tpf";
			// Index 1 is shared with the systex fallback used by the other archive types.
			AccessPath secondAccessPath = new AccessPath(_rootArchives[1]);
			secondAccessPath.Add("/sfx/frpg_sfxbnd_commoneffects_resource.ffxbnd.dcx");
			secondAccessPath.Add(offsetFile2);
			secondAccessPath.Add(0, false);
			res.Add(secondAccessPath);

			// Step 5: Return our collection as an array.
			return res.ToArray();
		}

		/// <summary>
		/// Only the file name of the second path element is checked, so a path with fewer than two
		/// names cannot be handled here.
		/// </summary>
		private AccessPath GenerateSpecificExceptionAccessPath_FFXBND(string textureName)
		{
			// Read the "s*****" effect ID from the file name in our path
			string fileName = System.IO.Path.GetFileName(_accessPath.GetNameAt(1));
			int sPos = fileName.IndexOf('s');
			// Takes the 's' and the five characters after it, e.g. "fxr_s15810.fxr" gives
			// "s15810". If no 's' exists, sPos is -1 and the later length and digit checks decide.
			string specialExceptionCheckName = fileName.SubstringSafe(sPos, 6);

			int specialExceptionCheckID = -1;
			// Requires exactly five digits after the 's'; anything shorter or non-numeric falls
			// through to null.
			if (specialExceptionCheckName.Length == 6 && int.TryParse(specialExceptionCheckName.Substring(1), out specialExceptionCheckID))
			{
				// Known effect IDs whose textures live elsewhere.
				string lookupName = specialExceptionCheckName.ToLower();
				if (lookupName == "s15810")
				{
					AccessPath first = new AccessPath(_rootArchives[3]);
					first.Add("/chr/c5180.texbnd.dcx");
					first.Add(100, true);
					first.Add(textureName);
					return first;
				}
			}

			// No edge cases are present.
			return null;
		}

		private AccessPath[] GeneratePrioritizedAccessPaths_PARTSBND(string textureName)
		{
			// Step 1: Put together a new list which will have all of the AccessPaths we can follow to try and locate the texture contained within the PARTSBND.
			List<AccessPath> res = new List<AccessPath>();

			// Step 2: If we recognize a specific edge case, add that path first so it has the highest priority.
			AccessPath specialExceptionAccessPath = GenerateSpecificExceptionAccessPath_PARTSBND(textureName);
			if (specialExceptionAccessPath != null) res.Add(specialExceptionAccessPath);

			// Step 3: Add the most direct access path, the same parent directory, with a BND_ID of 100.
			AccessPath firstAccessPath = new AccessPath(_accessPath.RootArchive);
			firstAccessPath.Add(_accessPath.GetNameAt(0));
			firstAccessPath.Add(100, true);
			firstAccessPath.Add(textureName);
			res.Add(firstAccessPath);

			// Step 4: Take the first 9 characters of the texture name as a model ID, and look in the PARTSBND of that model.
			string modelID = textureName.SubstringSafe(0, 9);
			if (modelID.Length == 9)
			{
				string firstOffsetFile = $"/parts/{modelID}.partsbnd.dcx";
				AccessPath second = new AccessPath(_rootArchives[2]);
				second.Add(firstOffsetFile);
				second.Add(100, true);
				second.Add(textureName);
				res.Add(second);
			}

			// Step 5: Check the common body textures.
			AccessPath third = new AccessPath(_rootArchives[2]);
			third.Add("/parts/common_body.tpf.dcx");
			third.Add(textureName);
			res.Add(third);

			// Step 6: Check fallback /other/systex.tpf.dcx
			AccessPath fourth = new AccessPath(_rootArchives[1]);
			fourth.Add("/other/systex.tpf.dcx");
			fourth.Add(textureName);
			res.Add(fourth);

			// Step 7: Return our collection as an array.
			return res.ToArray();
		}

		private AccessPath GenerateSpecificExceptionAccessPath_PARTSBND(string textureName)
		{
			return null;
		}

		private AccessPath[] GeneratePrioritizedAccessPaths_CHRBND(string textureName)
		{
			// Step 1: Put together a new list which will have all of the AccessPaths we can follow to try and locate the texture contained within the CHRBND.
			List<AccessPath> res = new List<AccessPath>();

			// Step 2: If we recognize a specific edge case, add that path first so it has the highest priority.
			AccessPath specialExceptionAccessPath = GenerateSpecificExceptionAccessPath_CHRBND(textureName);
			if (specialExceptionAccessPath != null) res.Add(specialExceptionAccessPath);

			//////// Step 3: Make the first AccessPath.
			// Get the name (CHRBND offset), but with TEXBND as the extension. After that, go to file 100 and look for that file name.
			string optionA = _accessPath.GetNameAt(0);
			// Only the lowercase "chrbnd" is replaced, because string.Replace is case-sensitive.
			optionA = optionA.Replace("chrbnd", "texbnd");
			AccessPath first = new AccessPath(_accessPath.RootArchive);
			first.Add(optionA);
			first.Add(100, true);
			first.Add(textureName);
			res.Add(first);

			//////// Step 4: Next, try to find the "c*" within the target texture name, check if it's a 4 char number, and use that character ID in place of the one in the CHRBND name.
			int cPos = textureName.ToLower().IndexOf('c');
			int chrNum = -1;
			// The first 'c' in the name is used even if it is not the start of the ID; a later
			// "cNNNN" is missed when an earlier 'c' is not followed by four digits.
			if (cPos >= 0 && int.TryParse(textureName.SubstringSafe(cPos + 1, 4), out chrNum))
			{
				// 5 chars starting at index 5
				string charPortionOfOrgName = _accessPath.GetNameAt(0).SubstringSafe(5, 5);
				string charPortionOfTextureName = textureName.SubstringSafe(cPos, 5);
				// Replaces every occurrence of that five-character piece, not only the ID
				// position.
				string dynamicName = _accessPath.GetNameAt(0).Replace(charPortionOfOrgName, charPortionOfTextureName);
				dynamicName = dynamicName.Replace("chrbnd", "texbnd");
				AccessPath second = new AccessPath(_accessPath.RootArchive);
				second.Add(dynamicName);
				second.Add(100, true);
				second.Add(textureName);
				res.Add(second);
			}

			//////// Step 5: where the textureName contains an 'o' followed by a 6 digit number, follow this to an OBJBND.
			int oPos = textureName.ToLower().IndexOf('o');
			int objNum = -1;
			// Needs six digits after the 'o', e.g. "o302100_a" gives "o302100".
			if (oPos >= 0 && int.TryParse(textureName.SubstringSafe(oPos + 1, 6), out objNum))
			{
				// First, obtain the object reference using the special character.
				string objName = textureName.SubstringSafe(oPos, 7);
				AccessPath third = new AccessPath(_rootArchives[4]);
				third.Add($"/obj/{objName}.objbnd.dcx");
				third.Add(100, true);
				third.Add(textureName);
				res.Add(third);
			}

			// Last: Check fallback /other/systex.tpf.dcx
			AccessPath final = new AccessPath(_rootArchives[1]);
			final.Add("/other/systex.tpf.dcx");
			final.Add(textureName);
			res.Add(final);

			// Last: Return our collection as an array.
			return res.ToArray();
		}

		private AccessPath GenerateSpecificExceptionAccessPath_CHRBND(string textureName)
		{
			// Read the "c****" character ID from the CHRBND name.
			string resName = _accessPath.GetNameAt(0).Substring(5);
			int cPos = resName.IndexOf('c');
			string charPortion = resName.SubstringSafe(cPos, 5);

			int charID = -1;
			if (charPortion.Length == 5 && int.TryParse(charPortion.Substring(1), out charID))
			{
				// Known character IDs whose textures live in an OBJBND.
				string lookupName = charPortion.ToLower();
				// The comparison is case-insensitive because of the ToLower above.
				if (lookupName == "c3140" || lookupName == "c3141")
				{
					AccessPath first = new AccessPath(_rootArchives[4]);
					first.Add("/obj/o009990.objbnd.dcx");
					first.Add(100, true);
					first.Add(textureName);
					return first;
				}
			}

			// No edge cases are present.
			return null;
		}

		private AccessPath[] GeneratePrioritizedAccessPaths_OBJBND(string textureName)
		{
			// Step 1: Put together a new list which will have all of the AccessPaths we can follow to try and locate the texture contained within the OBJBND.
			List<AccessPath> res = new List<AccessPath>();

			// Step 2: If we recognize a specific edge case, add that path first so it has the highest priority.
			AccessPath specialExceptionAccessPath = GenerateSpecificExceptionAccessPath_OBJBND(textureName);
			if (specialExceptionAccessPath != null) res.Add(specialExceptionAccessPath);

			// Step 3: Get the name (OBJBND offset), with an identical name, and now follow the 100_name entry to the texture file.
			AccessPath first = new AccessPath(_accessPath.RootArchive);
			first.Add(_accessPath.GetNameAt(0));
			first.Add(100, true);
			first.Add(textureName);
			res.Add(first);

			// Step 4: Check fallback /other/systex.tpf.dcx
			AccessPath second = new AccessPath(_rootArchives[1]);
			second.Add("/other/systex.tpf.dcx");
			second.Add(textureName);
			res.Add(second);

			// Last: Return our collection as an array.
			return res.ToArray();
		}

		private AccessPath GenerateSpecificExceptionAccessPath_OBJBND(string textureName)
		{
			return null;
		}

		private AccessPath[] GeneratePrioritizedAccessPaths_MAPBND(string textureName)
		{
			// Step 1: Put together a new list which will have all of the AccessPaths we can follow to try and locate the texture contained within the MAPBND.
			List<AccessPath> res = new List<AccessPath>();

			// Step 2: If we recognize a specific edge case, add that path first so it has the highest priority.
			AccessPath specialExceptionAccessPath = GenerateSpecificExceptionAccessPath_MAPBND(textureName);
			if (specialExceptionAccessPath != null) res.Add(specialExceptionAccessPath);

			// Step 3: Textures are spread alphabetically over the BHDs; pick the BHD whose range holds the texture name.
			if (string.Compare(textureName, "m30_00_o1290_bookshelf_01_a", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m30/m30_0000.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m30_00_o309177_01_n", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m30/m30_0001.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m30_00_o4820_pillar_02_a", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m30/m30_0002.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m30_m35_00_o324014_r_l", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m30/m30_0003.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m31_00_enkei_oujo_00_n", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m31/m31_0000.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m31_00_rockwall_13_n_l", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m31/m31_0001.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m31_00_stonefloor_14_n", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m31/m31_0002.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m31_00_woodwall_01_n_l", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m31/m31_0003.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m32_00_Mountain007_n", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m32/m32_0000.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m32_00_o324030_stone_tablet_02_n", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m32/m32_0001.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m32_00_o329210_8_n", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m32/m32_0002.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m32_tree_05_r_l", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m32/m32_0003.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m33_00_o324020_grace_01_a", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m33/m33_0000.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m33_00_o331060_01_a", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m33/m33_0001.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m33_00_o331319_wall_01_a", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m33/m33_0002.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m33_waterplant_03_m_l", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m33/m33_0003.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m34_00_o309304_parth_01_n", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m34/m34_0000.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m34_00_o4820_pillar01_n", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m34/m34_0001.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m34_01_o401156_02_n", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m34/m34_0002.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m34_WoodPlank_05_r_l", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m34/m34_0003.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m35_00_o314024_arch_01_n", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m35/m35_0000.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m35_00_o350015_04_a", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m35/m35_0001.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m35_00_o350207_a", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m35/m35_0002.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m35_00_WoodPlank_05_r_l", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m35/m35_0003.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m37_00_c5225_body_03_n", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m37/m37_0000.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m37_00_o373016_n", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m37/m37_0001.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m37_00_Outside_GrassyMud_n", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m37/m37_0002.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m37_00_WoodTile_00_a_l", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m37/m37_0003.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m38_00m34_00_o304870_02_r_l", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m38/m38_0000.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m38_00_magma_01_v", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m38/m38_0001.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m38_00_o330005_n", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m38/m38_0002.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m38_00_WP_A_2025_r_l", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m38/m38_0003.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m39_00_m30_00_sewage_01_n", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m39/m39_0000.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m39_00_statue_00_a", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m39/m39_0001.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m39_m37_00_BonFireChurchPlasterWall_s_l", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m39/m39_0002.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m39_m40_00_rock_44_n_l", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m39/m39_0003.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m40_00_GroundTile_Single_300_n_l", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m40/m40_0000.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m40_00_o2400_10_pattern2_a", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m40/m40_0001.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m40_00_rockwall_323_r_l", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m40/m40_0002.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m40_o364002_trunk_r_l", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m40/m40_0003.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m41_00m32_00_o324005_stone_02_r_l", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m41/m41_0000.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m41_00_m37_00_bldgA_pillar_03_a", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m41/m41_0001.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m41_00_m40_00_o4820_carpet_b_02_a", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m41/m41_0002.tpfbhd", textureName));
			}
			else if (string.Compare(textureName, "m41_00_Test_sun_000_a_l", StringComparison.OrdinalIgnoreCase) <= 0)
			{
				res.Add(GenerateAlphabeticalAccessPath_MAPBND(@"/map/m41/m41_0003.tpfbhd", textureName));
			}

			// Step 4: Check fallback /other/systex.tpf.dcx
			AccessPath secondAccessPath = new AccessPath(_rootArchives[1]);
			secondAccessPath.Add("/other/systex.tpf.dcx");
			secondAccessPath.Add(textureName);
			res.Add(secondAccessPath);

			// Last: Return our collection as an array.
			return res.ToArray();
		}

		private AccessPath GenerateSpecificExceptionAccessPath_MAPBND(string textureName)
		{
			return null;
		}

		/// <summary>
		/// For example "m30_00_wall_a" in "/map/m30/m30_0000.tpfbhd" resolves to entry 0 of
		/// "m30_00_wall_a.tpf.dcx".
		/// </summary>
		private AccessPath GenerateAlphabeticalAccessPath_MAPBND(string bhdName, string textureName)
		{
			// Expected path: <bhdName>/<textureName>.tpf.dcx, entry 0
			string normalBinderName = $"{textureName}.tpf.dcx";

			AccessPath primaryAccessPath = new AccessPath(_rootArchives[5]);
			primaryAccessPath.Add(bhdName);
			primaryAccessPath.Add(normalBinderName);
			primaryAccessPath.Add(0, false);
			return primaryAccessPath;
		}

		#endregion

		#region - Private Internal Types -

		private enum AutoDetectType
		{
			Unknown,
			FFXBND,
			PARTSBND,
			CHRBND,
			OBJBND,
			MAPBND
		}

		#endregion
	}
}
