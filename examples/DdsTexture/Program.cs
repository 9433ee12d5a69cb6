using System;
using UnityEngine;

namespace Examples.DdsTexture
{
    /// <summary>
    /// The host's part: loads the DDS file given on the command line with each texture type, plain and
    /// inverted, and prints the texture's size and its first pixel.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            foreach (Codec_DDSDLL.TextureType type in Enum.GetValues(typeof(Codec_DDSDLL.TextureType)))
            {
                foreach (bool invert in new[] { false, true })
                {
                    string name = type + (invert ? "_Invert" : "");
                    Action<string> error = message => Console.WriteLine(name + ": error: " + message);
                    Texture2D tex = invert
                        ? Codec_DDSDLL.LoadDDS_Texture2D_Invert(args[0], type, error)
                        : Codec_DDSDLL.LoadDDS_Texture2D(args[0], type, error);
                    if (tex == null)
                        continue;
                    Color32 c = tex.GetPixels32(0)[0];
                    Console.WriteLine($"{name}: {tex.width}x{tex.height}, first pixel r={c.r} g={c.g} b={c.b} a={c.a}");
                }
            }
        }
    }
}
