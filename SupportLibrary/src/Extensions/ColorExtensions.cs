/*
 * Formats a color as uppercase #RRGGBB hex, ignoring its alpha channel.
 */
using System.Drawing;

namespace SupportLibrary.Extensions
{
    public static class ColorExtensions
    {
        public static string ToHex(this Color color) => string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
    }
}
