namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// These fields hold the image header values: size in pixels, bit depth, colour type, and the
    /// compression, filter and interlace method codes. Each code fits in one byte.
    /// </summary>
    internal sealed class PngHeader
    {
        /// <summary>
        /// Image width in pixels
        /// </summary>
        public int Width;
        /// <summary>
        /// Image height in pixels
        /// </summary>
        public int Height;
        /// <summary>
        /// Bits per channel
        /// </summary>
        public byte BitDepth;
        /// <summary>
        /// Color type which determines interpretation of pixel channels
        /// </summary>
        public byte ColorType;
        /// <summary>
        /// Compression method for IDAT chunk pixel data
        /// </summary>
        public byte CompressionMethod;
        /// <summary>
        /// Wether the pixel data is filtered (this is true for PNG)
        /// </summary>
        public byte FilterMethod;
        /// <summary>
        /// PNG can be interlaced
        /// </summary>
        public byte InterlaceMethod;
    }
}
