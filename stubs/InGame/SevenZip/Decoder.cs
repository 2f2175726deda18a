// Stand-in for the LZMA decoder of the LZMA SDK (SevenZip.Compression.LZMA.Decoder), which the
// game's LZMAHelper uses: the work is handed on to the LZMA decoder of the SharpCompress package.
// Compiled into the game's assembly, as it implements the game's own SevenZip interfaces.
using System.IO;

namespace SevenZip.Compression.LZMA
{
    /// <summary>
    /// Decodes a raw LZMA stream: SetDecoderProperties takes the 5 bytes of properties that
    /// precede it (lc, lp, pb and the dictionary size), Code unpacks outSize bytes, reporting
    /// progress and statistics as it goes.
    /// </summary>
    public class Decoder : ICoder, ISetDecoderProperties
    {
        private readonly SharpCompress.Compressors.LZMA.Decoder _decoder = new SharpCompress.Compressors.LZMA.Decoder();

        public void SetDecoderProperties(byte[] properties)
        {
            _decoder.SetDecoderProperties(properties);
        }

        public void Code(Stream inStream, Stream outStream, long inSize, long outSize,
            ICodeProgress progress, UpdateStatisticsCallback updateCallback)
        {
            _decoder.Code(inStream, outStream, inSize, outSize,
                progress == null && updateCallback == null ? null : new Progress(progress, updateCallback));
        }

        /// <summary>
        /// Passes the package's progress reports on to the caller's progress and statistics.
        /// </summary>
        private class Progress : SharpCompress.Compressors.LZMA.ICodeProgress
        {
            private readonly ICodeProgress _progress;
            private readonly UpdateStatisticsCallback _updateCallback;

            public Progress(ICodeProgress progress, UpdateStatisticsCallback updateCallback)
            {
                _progress = progress;
                _updateCallback = updateCallback;
            }

            public void SetProgress(long inSize, long outSize)
            {
                if (_progress != null)
                    _progress.SetProgress(inSize, outSize);
                if (_updateCallback != null)
                    _updateCallback();
            }
        }
    }
}
