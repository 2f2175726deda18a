namespace SevenZip
{
    /// <summary>
    /// The ICodeProgress interface provides functions to report the compression progress and the number of processed bytes to a calling program.
    /// </summary>
    public interface ICodeProgress
    {
        /// <summary>
        /// Callback progress function.
        /// </summary>
        /// <param name="inSize">
        /// Size of packed data.
        /// </param>
        /// <param name="outSize">
        /// Size of unpacked data.
        /// </param>
        /// <remarks>
        /// ICoder interface can use SetProgress method to provide the encoding progress to a calling program. 
        /// Some values can be undefined in SetProgress(). In that case ICoder must provide correct common value.
        /// So LZMA encoder can provide real values of <paramref name="outSize"/> and undefined (<c>0</c>) value for <paramref name="inSize"/>.
        /// </remarks>
        void SetProgress(long inSize, long outSize);
    }
}
