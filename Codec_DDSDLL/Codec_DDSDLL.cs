/*
 * Loads DDS data from a file name or a byte buffer into a mipmapped ARGB32 Texture2D. The file
 * overloads pass the loaded buffer to the buffer overloads through a callback. Those parse the
 * image, receive decoded pixels one mip level at a time, and write each level with SetPixels32
 * before a single Apply. The texture type chooses a per-pixel remap, and the Invert variants also
 * flip RGB; diffuse pixels pass through unchanged.
 */
using UnityEngine;
using System;

public class Codec_DDSDLL : MonoBehaviour {
	public enum TextureType{
		Diffuse,
		NormalMap,
		SpecularMap
	}


	/// <summary>
	/// Texture stays null unless the loader invokes the buffer callback before returning; a missing file
	/// is reported through the error callback.
	/// </summary>
	public static Texture2D LoadDDS_Texture2D(string filename, TextureType type = TextureType.Diffuse, Action<string> errorCallback = null){
		Texture2D tex = null;
		Codec_DDS.DDS_Decompress.LoadDDSByFilename_INTERNAL(filename, (buffer) =>{
			tex = LoadDDS_Texture2D(buffer, type, errorCallback);
		}, errorCallback);
		return tex;
	}

	public static Texture2D LoadDDS_Texture2D(byte[] buffer, TextureType type = TextureType.Diffuse, Action<string> errorCallback = null){
		var image = Codec_DDS.Image.Load(buffer);
		// The texture size comes from the parsed DDS description, and a mip chain is requested so
		// each decoded level has a slot.
		var tex = new Texture2D(image.Description.Width, image.Description.Height, TextureFormat.ARGB32, true);
		Codec_DDS.DDS_Decompress.LoadDDSByImage_INTERNAL(image, (mipLevel, colors) => {
			SetImagePixels(tex, colors, mipLevel, type);
		}, errorCallback);
		tex.Apply ();

		return tex;
	}

	static void SetImagePixels(Texture2D tex, Color32[] colors, int mipLevel, TextureType type){
		switch (type) {
		case TextureType.NormalMap:
			for (int i = 0; i < colors.Length; i++) {
				var color = colors [i];
				// Red is copied into both red and green, blue is cleared and alpha is made opaque,
				// so r=200 becomes (200,200,0,255).
				colors [i] = new Color32 (color.r, color.r, 0, 0XFF);
			}
			break;
		case TextureType.SpecularMap:
			for (int i = 0; i < colors.Length; i++) {
				var color = colors [i];
				// RGB becomes a fixed grey and the source red moves into alpha.
				colors [i] = new Color32 ( 
					51, 
					51, 
					51, 
					color.r
				);
			}
			break;
		}

		// The remaps above overwrite the decoder's array in place before it is written to this mip
		// level.
		tex.SetPixels32 (colors, mipLevel);
	}

	public static Texture2D LoadDDS_Texture2D_Invert(string filename, TextureType type = TextureType.Diffuse, Action<string> errorCallback = null){
		Texture2D tex = null;
		Codec_DDS.DDS_Decompress.LoadDDSByFilename_INTERNAL(filename, (buffer) => {
			tex = LoadDDS_Texture2D_Invert (buffer, type, errorCallback);
		}, errorCallback);
		return tex;
	}

	public static Texture2D LoadDDS_Texture2D_Invert(byte[] buffer, TextureType type = TextureType.Diffuse, Action<string> errorCallback = null){
		var image = Codec_DDS.Image.Load(buffer);
		var tex = new Texture2D(image.Description.Width, image.Description.Height, TextureFormat.ARGB32, true);
		Codec_DDS.DDS_Decompress.LoadDDSByImage_INTERNAL(image, (mipLevel, colors) => {
			SetImagePixels_Invert(tex, colors, mipLevel, type);
		}, errorCallback);
        tex.Apply ();

        return tex;
	}

	static void SetImagePixels_Invert(Texture2D tex, Color32[] colors, int mipLevel, TextureType type){
		switch (type) {
		case TextureType.NormalMap:
			//alpha = r
			for (int i = 0; i < colors.Length; i++) {
				var color = colors [i];
				// Green fills all three colour channels before inversion, so g=55, r=200 becomes
				// (200,200,200,200).
				colors [i] = InvertColor(new Color32 (color.g, color.g, color.g, color.r));
			}
			break;
		case TextureType.SpecularMap:
			for (int i = 0; i < colors.Length; i++) {
				var color = colors [i];
				colors [i] = InvertColor(
					new Color32 (
						51, 
						51, 
						51, 
						color.r
					));
			}
			break;
		}

		tex.SetPixels32 (colors, mipLevel);
	}

	/// <summary>
	/// Alpha is left untouched, and byte subtraction from 0xFF cannot go below zero.
	/// </summary>
	static Color32 InvertColor(Color32 color){
		color.r = (byte)(0XFF - color.r);
		color.g = (byte)(0XFF - color.g);
		color.b = (byte)(0XFF - color.b);
		return color;
	}
}
