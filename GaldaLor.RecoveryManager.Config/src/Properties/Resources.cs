/*
 * Hands each view its image: every property calls Blank, which builds a new 16x16 bitmap on each
 * read, so no two reads share an object and each caller holds its own bitmap.
 */
using System.Drawing;

namespace GaldaLor.RecoveryManager.Config.Properties
{
    /// <summary>
    /// The images of the views: blank 16x16 placeholders until the art is added.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap Home { get { return Blank(); } }
        internal static Bitmap Wait { get { return Blank(); } }
        internal static Bitmap Check { get { return Blank(); } }
        internal static Bitmap Error { get { return Blank(); } }
        internal static Bitmap Warning { get { return Blank(); } }
        internal static Bitmap Service { get { return Blank(); } }
        internal static Bitmap Volume { get { return Blank(); } }
        internal static Bitmap Protection { get { return Blank(); } }
        internal static Bitmap Logs { get { return Blank(); } }

        /// <summary>
        /// With no pixel format given, the bitmap is 32-bit ARGB and starts fully transparent.
        /// </summary>
        private static Bitmap Blank()
        {
            return new Bitmap(16, 16);
        }
    }
}
