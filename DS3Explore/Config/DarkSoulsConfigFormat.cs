using System;
using System.IO;
using System.Xml.Serialization;

namespace DS3Explore.Config
{
    /// <summary>
    /// The renderer's option flags and the folders the window keeps between runs, stored as XML
    /// in a settings file beside the program.
    /// </summary>
    public class DarkSoulsConfigFormat
    {
        private const string FileName = "DS3Explore.settings.xml";

        public bool CameraSpin { get; set; }
        public bool Backlight { get; set; }
        public bool GroundPlate { get; set; }
        public bool GroundPlateOrigin { get; set; }
        public bool Skybox { get; set; }
        public bool TextureFit { get; set; }
        public string GameFolder { get; set; } = string.Empty;
        public string OutputFolder { get; set; } = string.Empty;

        private static string FilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);

        /// <summary>
        /// Reads the settings file; the defaults when there is none yet.
        /// </summary>
        public static DarkSoulsConfigFormat Load()
        {
            if (!File.Exists(FilePath))
                return new DarkSoulsConfigFormat();

            using (FileStream stream = File.OpenRead(FilePath))
            {
                return (DarkSoulsConfigFormat)new XmlSerializer(typeof(DarkSoulsConfigFormat)).Deserialize(stream);
            }
        }

        public void Save()
        {
            using (FileStream stream = File.Create(FilePath))
            {
                new XmlSerializer(typeof(DarkSoulsConfigFormat)).Serialize(stream, this);
            }
        }
    }
}
