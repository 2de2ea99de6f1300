/*
 * Converts colors to and from packed 24-bit RGB integers and hands out colors from a fixed table
 * of 100 bright entries. The table is built lazily on the first request, and entries are picked by
 * index modulo 100.
 */
using System.Windows.Media;

namespace AltaRo.Framework
{
    /// <summary>
    /// Provides a fixed palette of bright colors
    /// </summary>
    public static class ColorProvider
    {
        /// <summary>
        /// Rows of three bytes in red, green, blue order, read by GetBrightColor. Stays null until
        /// the first call needs it.
        /// </summary>
        private static byte[,] _brightColors;

        public static Color FromRGB(int rgb)
        {
            // Bits 16–23 give red, 8–15 green and 0–7 blue; higher bits are ignored. Example:
            // 0x12AB34 gives r=0x12, g=0xAB, b=0x34.
            byte r = (byte)((rgb & 0xFF0000) >> 0x10);
            byte g = (byte)((rgb & 0x00FF00) >> 0x08);
            byte b = (byte)((rgb & 0x0000FF));
            // Color.FromRgb sets alpha to 255, so the result is always opaque.
            return Color.FromRgb(r, g, b);
        }

        public static int ToRGB(Color c)
        {
            // Inverse of FromRGB with alpha dropped, so a round trip keeps only the color
            // channels. Example: R=0x12, G=0xAB, B=0x34 packs to 0x12AB34.
            return (c.R << 16) | (c.G << 8) | c.B;
        }

        /// <summary>
        /// Gets the bright colors.
        /// </summary>
        /// <param name="index">The index.</param>
        public static Color GetBrightColor(int index)
        {
            // The table is built only on the first call that finds it missing.
            if (_brightColors == null)
            {
                GenerateBrightColors();
            }

            // Indices wrap every 100, so 7 and 207 give the same color. A negative index leaves a
            // negative remainder (-3 % 100 = -3), and the array access then throws
            // IndexOutOfRangeException.
            int colorCount = index % 100;//only have 100 colors
            return Color.FromRgb(_brightColors[colorCount, 0], _brightColors[colorCount, 1], _brightColors[colorCount, 2]);
        }

        private static void GenerateBrightColors()
        {
            // Exactly 100 rows, matching the modulus in GetBrightColor; changing the row count
            // means changing that 100 as well.
            _brightColors = new byte[,]{
                                            {217,163,188},{158,186,128},{137,238,190},{183,199,213},{229,160,237},
                                             {208,211,171},{254,172,194},{172,133,218},{151,184,152},{197,145,176},
                                             {176,196,238},{222,157,133},{140,246,157},{247,170,219},{165,131,242},
                                             {210,219,138},{190,143,200},{237,211,133},{214,155,157},{132,244,181},
                                             {178,205,205},{157,128,139},{203,217,162},{249,178,186},{188,190,214},
                                             {146,190,143},{232,214,153},{171,203,229},{217,164,252},{196,215,186},
                                             {242,176,210},{160,137,233},{139,188,167},{185,149,191},{164,200,253},
                                             {210,161,149},{128,250,172},{235,174,234},{153,135,130},{199,224,153},
                                             {178,147,215},{125,200,219},{203,159,173},{212,211,167},{167,209,220},
                                             {146,132,154},{192,221,178},{238,182,201},{217,234,135},{135,195,159},
                                             {195,199,175},{160,207,244},{206,168,140},{185,219,202},{231,180,225},
                                             {148,141,249},{128,192,183},{173,153,206},{153,205,141},{198,165,164},
                                             {203,230,057},{223,178,250},{141,139,145},{187,228,169},{166,151,231},
                                             {186,217,232},{191,163,188},{204,227,166},{155,213,235},{134,136,169},
                                             {180,225,193},{226,186,216},{205,238,151},{251,199,174},{230,250,236},
                                             {169,204,180},{194,172,155},{173,223,217},{219,184,241},{137,145,136},
                                             {244,196,198},{162,157,222},{141,209,156},{187,170,179},{233,131,203},
                                             {212,182,137},{130,143,161},{176,232,184},{155,155,246},{201,244,142},
                                             {180,167,204},{226,128,227},{144,217,251},{251,141,185},{169,229,208},
                                             {214,190,232},{194,242,166},{239,203,189},{166,222,219},{136,215,147}};
        }
    } // End Class
}
