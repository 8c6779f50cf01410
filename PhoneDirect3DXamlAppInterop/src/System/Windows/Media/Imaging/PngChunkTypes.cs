namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Provides names of most common chunks.
    /// More at http://www.libpng.org/pub/png/spec/1.2/PNG-Chunks.html
    /// </summary>
    internal static class PngChunkTypes
    {
        /// <summary>
        /// Critical, must appear first. Image header: stuff like dimensions, colour type, etc.
        /// </summary>
        public const string Header = "IHDR";

        /// <summary>
        /// Critical, must appear before IDAT and after IHDR. Contains the palette. Can appear zero or once.
        /// </summary>
        public const string Palette = "PLTE";

        /// <summary>
        /// Critical, must appear after PLTE and before IEND. Image data. May appear multiple times.
        /// </summary>
        public const string Data = "IDAT";

        /// <summary>
        /// Critical, must appear last. Image trailer.
        /// </summary>
        public const string End = "IEND";

        /// <summary>
        /// Ancillary, must appear after PLTE. Paletee alpha.
        /// </summary>
        public const string PaletteAlpha = "tRNS";

        /// <summary>
        /// Ancillary, no restrictions. Textual data which you can query.
        /// </summary>
        public const string Text = "tEXt";

        /// <summary>
        /// Ancillary, must appear before IDAT. Image gamma.
        /// </summary>
        public const string Gamma = "gAMA";

        /// <summary>
        /// Ancillary, must appear before IDAT. Intended pixel size and/or aspect ratio.
        /// </summary>
        public const string Physical = "pHYs";
    }
}
