/*
 * Reads a PVR texture file into a PVRFile that holds the compressed image bytes together with
 * their dimensions and format code. LoadPvr takes the format code, a size and the metadata length
 * from fixed header offsets, reads the real width and height from the last eight bytes of the
 * metadata block, and reads everything after the metadata as image data. PVRFile maps three format
 * codes to Unity texture formats and gives the ratio of the real dimensions to the size. Callers
 * should check isSupported before reading textureFormat, which throws for any other code.
 */
using System;
using System.IO;
using UnityEngine;

public class PVRFile
{
    //Pre enumerated format codes
    //http://cdn.imgtec.com/sdk-documentation/PVR+File+Format.Specification.pdf

    //format code for etc texture compression
    private const int ETC_FORMAT_CODE = 6;
    private const int PVR_RGB4_CODE = 2;
    private const int PVR_RGBA4_CODE = 3;

    public PVRFile(int _realWidth, int _realHeight, int _size, byte[] _imageData, int _formatCode)
    {
        this.realWidth = _realWidth;
        this.realHeight = _realHeight;
        this.size = _size;
        this.imageData = _imageData;
        this.formatCode = _formatCode;
    }

    //code corresponding to the type of encoding
    private int formatCode { get; set; }

    public int realWidth { get; private set; }
    public int realHeight { get; private set; }

    public int size { get; private set; }
    public byte[] imageData { get; private set; }

    /// <summary>
    /// Example: a realHeight of 300 with a size of 512 gives about 0.586.
    /// </summary>
    public float tileRatioHeight 
    {
        get
        {
            return (float)(this.realHeight) / (float)size;
        }
    }

    public float tileRatioWidth 
    {
        get
        {
            return (float)(this.realWidth) / (float)size;
        }
        
    }

    /// <summary>
    /// True only for codes 6, 2 and 3, the same three codes that textureFormat maps.
    /// </summary>
    public bool isSupported 
    {
        get
        {
            if (formatCode != ETC_FORMAT_CODE &&
                formatCode != PVR_RGB4_CODE &&
                formatCode != PVR_RGBA4_CODE)
            {
                return false;
            }

            return true;
        }
    }

    public TextureFormat textureFormat
    {
        get
        {
            switch (this.formatCode)
            {
                case ETC_FORMAT_CODE:
                    return TextureFormat.ETC_RGB4;
                case PVR_RGB4_CODE:
                    return TextureFormat.PVRTC_RGB4;
                case PVR_RGBA4_CODE:
                    return TextureFormat.PVRTC_RGBA4;
                default:
                    throw new System.Exception("Unreacheable code");
            }
        }
    }
	
}
public class PVRHelper
{
    //width byte index
    private const int WIDTH_OFFSET = 24;
    private const int METADATA_SIZE_OFFSET = 48;
    private const int HEADER_SIZE = 52;
    private const int FORMAT_OFFSET = 8;

   
    
    

    public PVRHelper()
    {
    }

    public static PVRFile LoadPvr(string filepath)
    {
        // A missing file yields null without logging; read failures inside the try are logged and
        // also yield null.
        if (!File.Exists(filepath))
        {
            return null;
        }

        using (
            FileStream eheader = new FileStream(filepath, FileMode.Open)
           )
        {
            try
            {
                byte[] buffer = new byte[4];
                eheader.Seek(FORMAT_OFFSET, SeekOrigin.Begin);
                eheader.Read(buffer, 0, 4);
                // BitConverter uses the machine's byte order, so these reads assume it matches the
                // file's byte order.
                int formatCode = BitConverter.ToInt32(buffer, 0);

                eheader.Seek(WIDTH_OFFSET, SeekOrigin.Begin);
                eheader.Read(buffer, 0, 4);
                // The header's width field becomes size, the divisor for both tile ratios.
                int size = BitConverter.ToInt32(buffer, 0);

                eheader.Seek(METADATA_SIZE_OFFSET, SeekOrigin.Begin);
                eheader.Read(buffer, 0, 4);
                int offset = BitConverter.ToInt32(buffer, 0);


                // Everything after the 52-byte header and the metadata block is image data; for
                // example, a 1,068-byte file with 16 bytes of metadata gives 1,000 bytes.
                int arrayLength = (int)(eheader.Length - HEADER_SIZE - offset);
                byte[] imageData = new byte[arrayLength];

                // Steps back eight bytes from the end of the metadata: with 16 bytes of metadata
                // this seeks to 60, reads width and height from bytes 60 to 67, and leaves the
                // stream at 68, where the image data read below begins.
                eheader.Seek(HEADER_SIZE + offset - sizeof(int) * 2, SeekOrigin.Begin);

                eheader.Read(buffer, 0, 4);
                int width = BitConverter.ToInt32(buffer, 0);

                eheader.Read(buffer, 0, 4);
                int height = BitConverter.ToInt32(buffer, 0);

                eheader.Read(imageData, 0, arrayLength);
                PVRFile pvrFile = new PVRFile(width,height,size,imageData,formatCode) ;
                return pvrFile;
            }
            catch(System.Exception e)
            {
                Debug.LogError("[PVR HELPER] Exception "+e);
            }
        }

        return null;
    }
}
