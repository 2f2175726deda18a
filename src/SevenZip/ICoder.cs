namespace SevenZip
{
    using System.IO;

    /// <summary>
    /// The ICoder interface is implemented by all compression methods.
    /// </summary>
    public interface ICoder
    {
        /// <summary>
        /// This function is used for all compression and decompression.
        /// </summary>
        /// <param name="inStream">
        /// Input stream.
        /// </param>
        /// <param name="outStream">
        /// Output stream.
        /// </param>
        /// <param name="inSize">
        /// Size of input stream.
        /// </param>    
        /// <param name="outSize">
        /// Size of output stream.
        /// </param>
        /// <param name="progress">
        /// Provide the encoding progress to a calling program.
        /// </param>
        /// <param name="updateCallback">
        /// Statistics callback.
        /// </param>
        /// <remarks>
        /// Callback for updating statistics.
        /// Coder will call UpdateStatistics callback rarely. So the callback must not be slow.
        /// </remarks>
        void Code(Stream inStream, Stream outStream,
            long inSize, long outSize, ICodeProgress progress, UpdateStatisticsCallback updateCallback);
    }
}
