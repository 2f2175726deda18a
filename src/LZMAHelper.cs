using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using SevenZip.Compression.LZMA;
using UnityEngine;

/// <summary>
/// Class that contents functions to decompress using LZMA algorithm.
/// Decompression works only under LZMA1
/// </summary>
public class LZMAHelper
{
    private static LZMAHelper m_instance = null;//singleton instance
    private Thread LZMAThread = null;//Thread to run decompression on paralle

    /// <summary>
    /// Make constructor to be private so the class cab only be made using Instance
    /// </summary>
    private LZMAHelper()
    {}

    /// <summary>
    /// Return true if the LZMA manager is decompressing
    /// </summary>
    public bool processing { get; private set; }

    /// <summary>
    /// True if the last operation went successful
    /// </summary>
    public bool successful { get; private set; }

    /// <summary>
    /// Use this to access the LZMA static class
    /// </summary>
    public static LZMAHelper Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new LZMAHelper();
            }
            return m_instance;
        }
    }

    /// <summary>
    /// Decompress the input of byte with the LZMA1 algorithm
    /// </summary>
    /// <param name="input">Input compressed bytes</param>
    /// <returns>Decompressed file in byte array</returns>
    private byte[] DecompressLZMA(byte[] input)
    {
        // The input must start with a 5-byte decoder properties block, then an 8-byte
        // little-endian uncompressed length, then the compressed stream; any other layout decodes
        // garbage or throws.
        SevenZip.Compression.LZMA.Decoder decoder = new SevenZip.Compression.LZMA.Decoder();
        using (MemoryStream inputStream = new MemoryStream(input))
        {
            // Read the decoder properties
            byte[] properties = new byte[5];
            inputStream.Read(properties, 0, 5);

            // Read in the decompress file size.
            byte[] fileLengthBytes = new byte[8];
            inputStream.Read(fileLengthBytes, 0, 8);
            // Get the decompressed file size as an int.
            long fileLength = BitConverter.ToInt64(fileLengthBytes, 0);
            //write decompressed stream
            using (MemoryStream outputStream = new MemoryStream((int)fileLength))
            {
                decoder.SetDecoderProperties(properties);
                // Passing the whole input length is fine because the decoder stops once fileLength
                // bytes have been written.
                decoder.Code(inputStream, outputStream, inputStream.Length, fileLength, null, null);
                return outputStream.ToArray();
            }
        }
    }

    public byte[] result { get; set; }

    /// <summary>
    /// Decompress the input of byte with the LZMA1 algorithm
    /// </summary>
    /// <param name="array">Input compressed bytes</param>
    public void DecompressParallel(byte[] array)
    {
        this.successful = false;
        this.processing = true;

        // Runs on a pool thread, so callers must poll processing and read result only after it
        // turns false; result and the flags are written from that thread without locking.
        ThreadPool.QueueUserWorkItem( (_) => 
        {
            try
            {
                // The result is assigned before successful is set, so a caller that sees
                // successful true also finds the new data in result.
                this.result = DecompressLZMA(array);
                successful = true;
                processing = false;
            }
            catch
            {
                Debug.LogError("[LZMAHelper] failed to decompress");
                this.successful = false;
                this.processing = false;
            }
            finally
            {
                this.LZMAThread = null;
            }
        });
    }
}
