/*
 * Small string extension helpers: null to empty, taking a tail, overwriting in place, a
 * case-insensitive hash and a clamped substring. None of them check arguments, so bad indexes
 * throw from the underlying string calls.
 */
using System;
using System.Linq;
namespace DS3Explore.Extensions
{
    internal static class StringExtensions
    {
        public static string NullToEmpty(this string str)
        {
            string newString = string.Empty;
            if (str != null)
            {
                newString = str;
            }
            return newString;
        }
        //Returns the 'Length' of the string from its end.
        //No error handling so be careful to call this properly.
        public static string Last(this string str, int length)
        {
            return str.Substring(str.Length - length);
        }

        public static string ReplaceFrom(this string str, int index, string replacement)
        {
            // Inserts, then removes the same count right after it, so "abcdef".ReplaceFrom(1,
            // "XY") goes "aXYbcdef" then "aXYdef".
            return str.Insert(index, replacement).Remove(index + replacement.Length, replacement.Length);
        }

        public static uint GetHash(this string str)
        {
            if (string.IsNullOrEmpty(str))
                return 0;

            // Lowercasing first makes the hash ignore case, so "AB" and "ab" both give 37*97+98 =
            // 3687.
            return str.ToLowerInvariant().Aggregate(0u, (hash, t) => 37u * hash + t);
        }

        public static string SubstringSafe(this string str, int startIdx, int length)
        {
            // Clamps length to what remains, so (1, 10) on "abc" gives "bc".
            return str.Substring(startIdx, Math.Min(length, str.Length - startIdx));
        }
    }
}
