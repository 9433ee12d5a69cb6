using System.IO;

namespace DS3Explore.Extensions
{
    static class PathExtensions
    {
        public static string PathCombine(this string str, string other)
        {
            //to remove the drive from the file (so the result doesnt go to the root of an unknown drive)
            int index = other.IndexOf(':');
            // Everything up to the first colon and any leading slashes are dropped, so "C:\a\b"
            // joined to "out" gives "out\a\b" rather than a rooted path.
            string result = index != -1 ? other.Substring(index + 1).TrimStart('/', '\\') : other.TrimStart('/', '\\');
            return Path.Combine(str, result);
        }
    }
}
