using System;


namespace DarkSouls3.Exceptions {
    /// <summary>
    /// Thrown when a file's contents do not follow the layout of its format.
    /// </summary>
    public class FileFormatException : Exception {
        public FileFormatException(string message) : base(message) {
        }
    }
}
