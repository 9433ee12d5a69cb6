// Stands in for UnityEngine, the Unity engine that hosts the renderer's scripts (not rebuilt here):
// only the members that Codec_DDSDLL's script calls. Texture2D keeps each mip level's pixels in memory.
using System;

namespace UnityEngine {
	/// <summary>Base class of the engine's scripts; the stand-in has no behaviour of its own.</summary>
	public class MonoBehaviour {
	}

	/// <summary>A colour of four bytes: red, green, blue, alpha.</summary>
	public struct Color32 {
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32(byte r, byte g, byte b, byte a) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	/// <summary>Pixel formats of a texture.</summary>
	public enum TextureFormat {
		ARGB32
	}

	/// <summary>A 2D texture whose mip levels are kept as arrays of Color32.</summary>
	public class Texture2D {
		readonly Color32[][] levels;

		public int width { get; private set; }
		public int height { get; private set; }

		/// <summary>
		/// Makes a texture of the given size; with mipChain it has every level down to 1x1, else one level.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) {
			this.width = width;
			this.height = height;
			int count = 1;
			while (mipChain && Math.Max(width, height) >> count > 0)
				count++;
			levels = new Color32[count][];
			for (int i = 0; i < count; i++)
				levels[i] = new Color32[Math.Max(1, width >> i) * Math.Max(1, height >> i)];
		}

		/// <summary>Sets the pixels of one mip level (a copy of the array is kept).</summary>
		public void SetPixels32(Color32[] colors, int miplevel) {
			levels[miplevel] = (Color32[])colors.Clone();
		}

		/// <summary>Returns a copy of the pixels of one mip level.</summary>
		public Color32[] GetPixels32(int miplevel) {
			return (Color32[])levels[miplevel].Clone();
		}

		/// <summary>Uploads the pixels to the graphics card in the engine; here the pixels are already kept.</summary>
		public void Apply() {
		}
	}
}
