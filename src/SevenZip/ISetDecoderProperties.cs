namespace SevenZip
{
    /// <summary>
    /// Expects the five-byte header that IWriteCoderProperties writes for LZMA.
    /// </summary>
    public interface ISetDecoderProperties
    {
        /// <summary>
        /// Sets (LZMA) decoder properties.
        /// </summary>
        /// <param name="properties">
        /// Array of length 5 (<c>property, DictSize to dictionary size, lc, lp and pb</c> encoded with the special algorithm).
        /// </param>
        void SetDecoderProperties(byte[] properties);
    }
}
