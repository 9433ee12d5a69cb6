// Stands in for Codec_DDS, the DDS decoding library that Codec_DDSDLL's script calls (no registry serves it):
// only the called members. The decoding is handed on to the BCnEncoder.Net package.
using System;
using System.IO;
using BCnEncoder.Decoder;
using BCnEncoder.Shared.ImageFiles;
using UnityEngine;

namespace Codec_DDS {
	/// <summary>Size of a DDS image as its header gives it.</summary>
	public class ImageDescription {
		public int Width;
		public int Height;
	}

	/// <summary>A DDS image read from bytes; the pixels are decoded by DDS_Decompress.</summary>
	public class Image {
		internal DdsFile File;
		internal string Error;

		public ImageDescription Description { get; private set; }

		/// <summary>
		/// Reads a DDS image from its bytes. Bytes that hold no DDS image give a 0x0 description, and the
		/// reason goes to the error callback of DDS_Decompress.LoadDDSByImage_INTERNAL.
		/// </summary>
		public static Image Load(byte[] buffer) {
			var image = new Image { Description = new ImageDescription() };
			try {
				image.File = DdsFile.Load(new MemoryStream(buffer));
				image.Description.Width = (int)image.File.header.dwWidth;
				image.Description.Height = (int)image.File.header.dwHeight;
			} catch (Exception e) {
				image.Error = "Not a DDS image: " + e.Message;
			}
			return image;
		}
	}

	/// <summary>Reads DDS files and decodes DDS images into Color32 pixels, one array per mip level.</summary>
	public static class DDS_Decompress {
		/// <summary>Hands the file's bytes to bufferCallback, or reports a missing file to errorCallback.</summary>
		public static void LoadDDSByFilename_INTERNAL(string filename, Action<byte[]> bufferCallback, Action<string> errorCallback) {
			if (!System.IO.File.Exists(filename)) {
				errorCallback?.Invoke("File not found: " + filename);
				return;
			}
			bufferCallback(System.IO.File.ReadAllBytes(filename));
		}

		/// <summary>
		/// Calls callback once per mip level with that level's pixels (rows from the top); what cannot be
		/// decoded goes to errorCallback.
		/// </summary>
		public static void LoadDDSByImage_INTERNAL(Image image, Action<int, Color32[]> callback, Action<string> errorCallback) {
			if (image.File == null) {
				errorCallback?.Invoke(image.Error);
				return;
			}
			BCnEncoder.Shared.ColorRgba32[][] levels;
			try {
				levels = new BcDecoder().DecodeAllMipMaps(image.File);
			} catch (Exception e) {
				errorCallback?.Invoke("Cannot decode the DDS image: " + e.Message);
				return;
			}
			for (int level = 0; level < levels.Length; level++)
				callback(level, Array.ConvertAll(levels[level], c => new Color32(c.r, c.g, c.b, c.a)));
		}
	}
}
