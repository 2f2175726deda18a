namespace SevenZip
{
    using System.IO;

    /// <summary>
    /// The IWriteCoderProperties interface is used to receive the properties that were actually used to control the coding process by the current coder.
    /// </summary>
    public interface IWriteCoderProperties
    {
        /// <summary>
        /// Writes coder properties.
        /// </summary>
        /// <param name="outStream">
        /// Output stream.
        /// </param>
        /// <remarks>
        /// The actually used properties depend both on the encoder capabilities and on the properties supplied with the SetCoderProperties function. 
        /// For example, any properties, including those two above, may be not supported by current encoder. 
        /// And it can reduce, enlarge or do not change the value supplied with the properties.
        /// The current encoder can also return different values to the different arguments based on the size of input Stream: 
        /// For example, if size of input Stream is very small, the encoder can reduce the value of dictionary size.
        /// This function will be usually called after calling Code(ICodeProgress) function.
        /// </remarks>
        void WriteCoderProperties(Stream outStream);
    }
}
