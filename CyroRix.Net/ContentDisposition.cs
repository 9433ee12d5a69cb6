using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace CyroRix.Net
{
    /// <summary>
    /// Used to decode HTTP Content-Disposition elements.
    /// </summary>
    internal class ContentDisposition
    {
        internal string Filename { get; private set; }
        internal StringDictionary Parameters { get; private set; }
        internal string Type { get; private set; }

        /// <summary>
        /// Group 1 is the disposition type before the first ';', if any; groups 2 and 3 capture each
        /// key and its double-quoted value, repeated. Unquoted values do not match and cause a
        /// FormatException.
        /// </summary>
        private static readonly Regex MainRegex = new Regex("^([^;]+);?(?:\\s*([^=]+)=(\"[^\"]*\");?)*$",
        RegexOptions.Compiled);

        internal ContentDisposition(String s)
        {
            // An empty string is rejected with ArgumentNullException just like null.
            if (String.IsNullOrEmpty(s))
                throw new ArgumentNullException("s");

            Match match = MainRegex.Match(s);
            if (!match.Success)
                throw new FormatException("Input is not a valid Content-Disposition string");

            Group nameGroup = match.Groups[1];
            Group keyGroup = match.Groups[2];
            Group valueGroup = match.Groups[3];
            int attributeCount = keyGroup.Captures.Count;
            
            Type = nameGroup.Value;
            Parameters = new StringDictionary();

            // Keys and values come from the same repeated group, so their capture counts are equal
            // and index i pairs them.
            for (int i = 0; i < attributeCount; i++)
            {
                string key = keyGroup.Captures[i].Value;
                string value = valueGroup.Captures[i].Value;

                if (key.Equals("filename", StringComparison.InvariantCultureIgnoreCase))
                    Filename = value.Trim(new[] { '"', '\'' });
                else
                    Parameters.Add(key, value);
            }
        }
    }
}
