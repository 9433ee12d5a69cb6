namespace DarkSouls3.Extensions {
    /// <summary>
    /// Helpers for the strings of entry names.
    /// </summary>
    public static class StringExtensions {
        /// <summary>
        /// Returns the string itself, or an empty string for null.
        /// </summary>
        public static string NullToEmpty(this string str) {
            return str ?? string.Empty;
        }
    }
}
