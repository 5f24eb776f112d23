using System;
using System.Linq;

namespace GaldaLor.RecoveryManager.Util
{
    /// <summary>
    /// Controller paths: absolute and '/'-separated, such as /vol/VOLUME/PATH.
    /// </summary>
    public static class PathUtil
    {
        private static readonly char[] Separators = { '/', '\\' };

        /// <summary>
        /// Joins the parts with single '/' separators under a leading '/'; empty parts are skipped.
        /// </summary>
        public static string PathCombine(params string[] parts)
        {
            var segments = parts
                .Where(p => !String.IsNullOrEmpty(p))
                .SelectMany(p => p.Split(Separators, StringSplitOptions.RemoveEmptyEntries));
            return "/" + String.Join("/", segments);
        }

        public static string GetFilename(string path)
        {
            return path.Substring(path.LastIndexOfAny(Separators) + 1);
        }

        public static string GetDirectory(string path)
        {
            int index = path.LastIndexOfAny(Separators);
            return index <= 0 ? "/" : path.Substring(0, index);
        }
    }
}
