/*
 * Compresses pixel data to ETC1 through a native library, and thins data that is already encoded.
 * Each encode method runs the same sequence. It initialises the library and pins the source arrays
 * so their raw addresses stay valid. It then creates a compressor from width, height, level count
 * and one pointer per level, compresses, reads the compressed size, and copies into a pinned
 * output buffer. Last, it frees the handles and releases the compressor. The variants differ in
 * input type, in where the result goes (a new array, a caller's buffer or a Texture2D), in colour
 * or alpha compression, and in one or all mip levels. HalfScaleETC1 works only on 8-byte blocks
 * and makes no native calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

public static class ETC1Encoder
{
    /// <summary>
    /// Compresses a single level of Color32 pixels, with the mip count fixed at 1, and returns a
    /// new array whose length is the size the compressor reports.
    /// </summary>
    public static byte[] EncodeETC1(Color32[] pixels, int width, int height)
    {
        byte[] encodedBytes = null;
        // Every encode path here calls this before it creates a compressor.
        ETC1EncoderWrapper.InitLibrary();

        // One-element arrays because GenTextureCompressor takes one pointer per mip level, and
        // this overload passes exactly one level.
        GCHandle[] srcHnd = new GCHandle[1];
        IntPtr[] srcPtrs = new IntPtr[1];

        // Pinning stops the garbage collector from moving the array while native code reads it
        // through the raw address, so the handle must stay allocated through CompressTexture.
        srcHnd[0] = GCHandle.Alloc(pixels, GCHandleType.Pinned);
        srcPtrs[0] = srcHnd[0].AddrOfPinnedObject();

        IntPtr compressor = ETC1EncoderWrapper.GenTextureCompressor(width, height, 1, srcPtrs);
        ETC1EncoderWrapper.CompressTexture(compressor);
        // The output size is only known after compression, so the result buffer is allocated here
        // and not earlier.
        int totalSize = ETC1EncoderWrapper.GetCompressedDataSize(compressor);
        encodedBytes = new byte[totalSize];
        // Pinned so CopyCompressedData can write straight into the managed array.
        GCHandle dstHnd = GCHandle.Alloc(encodedBytes, GCHandleType.Pinned);
        IntPtr dataPtr = dstHnd.AddrOfPinnedObject();
        ETC1EncoderWrapper.CopyCompressedData(compressor, dataPtr);
        // Each handle is freed exactly once, and the IsAllocated checks keep a second Free from
        // being attempted.
        if (srcHnd[0].IsAllocated)
        {
            srcHnd[0].Free();
        }
        if (dstHnd.IsAllocated)
        {
            dstHnd.Free();
        }
        // Released last; the compressor pointer is not used after this call.
        ETC1EncoderWrapper.ReleaseCompressor(compressor);

        return encodedBytes;
    }

    /// <summary>
    /// Writes the compressed data into the caller's dest starting at destOffset, with no new array.
    /// dest must have GetCompressedDataSize bytes free from destOffset onward.
    /// </summary>
    public static void EncodeETC1_Inline(byte[] pixels, int width, int height, byte[] dest, int destOffset)
    {
        ETC1EncoderWrapper.InitLibrary();
        GCHandle[] srcHnd = new GCHandle[1];
        IntPtr[] srcPtrs = new IntPtr[1];

        srcHnd[0] = GCHandle.Alloc(pixels, GCHandleType.Pinned);
        srcPtrs[0] = srcHnd[0].AddrOfPinnedObject();

        IntPtr compressor = ETC1EncoderWrapper.GenTextureCompressor(width, height, 1, srcPtrs);
        ETC1EncoderWrapper.CompressTexture(compressor);
        int totalSize = ETC1EncoderWrapper.GetCompressedDataSize(compressor);
        GCHandle dstHnd = GCHandle.Alloc(dest, GCHandleType.Pinned);
        IntPtr dataPtr = dstHnd.AddrOfPinnedObject();
        // The offset is added to the pinned base address as a 64-bit value; for example,
        // destOffset 128 makes the copy start at dest[128].
        dataPtr = new IntPtr(dataPtr.ToInt64() + destOffset);
        ETC1EncoderWrapper.CopyCompressedData(compressor, dataPtr);
        if (srcHnd[0].IsAllocated)
        {
            srcHnd[0].Free();
        }
        if (dstHnd.IsAllocated)
        {
            dstHnd.Free();
        }
        ETC1EncoderWrapper.ReleaseCompressor(compressor);
    }

    /// <summary>
    /// Same flow as the Color32 overload, but the pixels arrive as a raw byte array.
    /// </summary>
    public static byte[] EncodeETC1(byte[] pixels, int width, int height)
    {
        byte[] encodedBytes = null;
        ETC1EncoderWrapper.InitLibrary();
        
        GCHandle[] srcHnd = new GCHandle[1];
        IntPtr[] srcPtrs = new IntPtr[1];

        srcHnd[0] = GCHandle.Alloc(pixels, GCHandleType.Pinned);
        srcPtrs[0] = srcHnd[0].AddrOfPinnedObject();

        IntPtr compressor = ETC1EncoderWrapper.GenTextureCompressor(width, height, 1, srcPtrs);
        ETC1EncoderWrapper.CompressTexture(compressor);
        int totalSize = ETC1EncoderWrapper.GetCompressedDataSize(compressor);
        encodedBytes = new byte[totalSize];
        GCHandle dstHnd = GCHandle.Alloc(encodedBytes, GCHandleType.Pinned);
        IntPtr dataPtr = dstHnd.AddrOfPinnedObject();
        ETC1EncoderWrapper.CopyCompressedData(compressor, dataPtr);
        if (srcHnd[0].IsAllocated)
        {
            srcHnd[0].Free();
        }
        if (dstHnd.IsAllocated)
        {
            dstHnd.Free();
        }
        ETC1EncoderWrapper.ReleaseCompressor(compressor);

        return encodedBytes;
    }

    /// <summary>
    /// Differs from the byte overload only in calling CompressTextureAlpha instead of
    /// CompressTexture.
    /// </summary>
    public static byte[] EncodeETC1Alpha(byte[] pixels, int width, int height)
    {
        byte[] encodedBytes = null;
        ETC1EncoderWrapper.InitLibrary();

        GCHandle[] srcHnd = new GCHandle[1];
        IntPtr[] srcPtrs = new IntPtr[1];

        srcHnd[0] = GCHandle.Alloc(pixels, GCHandleType.Pinned);
        srcPtrs[0] = srcHnd[0].AddrOfPinnedObject();

        IntPtr compressor = ETC1EncoderWrapper.GenTextureCompressor(width, height, 1, srcPtrs);
        ETC1EncoderWrapper.CompressTextureAlpha(compressor);
        int totalSize = ETC1EncoderWrapper.GetCompressedDataSize(compressor);
        encodedBytes = new byte[totalSize];
        GCHandle dstHnd = GCHandle.Alloc(encodedBytes, GCHandleType.Pinned);
        IntPtr dataPtr = dstHnd.AddrOfPinnedObject();
        ETC1EncoderWrapper.CopyCompressedData(compressor, dataPtr);
        if (srcHnd[0].IsAllocated)
        {
            srcHnd[0].Free();
        }
        if (dstHnd.IsAllocated)
        {
            dstHnd.Free();
        }
        ETC1EncoderWrapper.ReleaseCompressor(compressor);

        return encodedBytes;
    }

    /// <summary>
    /// Encodes every mip level of src into one byte array, passing one pinned pointer per level in
    /// level order. Returns null if reading any level throws.
    /// </summary>
    public static byte[] EncodeBytes(Texture2D src)
    {
        ETC1EncoderWrapper.InitLibrary();

        // GCHandle is a struct, so unfilled entries default to not allocated, which lets both
        // cleanup loops walk the whole array.
        GCHandle[] srcHnd = new GCHandle[src.mipmapCount];
        IntPtr[] srcPtrs = new IntPtr[src.mipmapCount];

        try
        {
            for (int i = 0; i < src.mipmapCount; i++)
            {
                Color32[] pixels = src.GetPixels32(i);
                srcHnd[i] = GCHandle.Alloc(pixels, GCHandleType.Pinned);
                srcPtrs[i] = srcHnd[i].AddrOfPinnedObject();
            }
        }
        catch (Exception e)
        {
            // Frees only the levels pinned before the failure; no compressor exists yet, so there
            // is nothing native to release.
            for (int i = 0; i < src.mipmapCount; i++)
            {
                if (srcHnd[i].IsAllocated)
                {
                    srcHnd[i].Free();
                }
            }

            return null;
        }

        // All levels go to one compressor, and their output comes back as a single buffer.
        IntPtr compressor = ETC1EncoderWrapper.GenTextureCompressor(src.width, src.height, src.mipmapCount, srcPtrs);
        Stopwatch sw = new Stopwatch();
        sw.Start();
        ETC1EncoderWrapper.CompressTexture(compressor);
        sw.Stop();
        int totalSize = ETC1EncoderWrapper.GetCompressedDataSize(compressor);

        byte[] encodedBytes = new byte[totalSize];
        GCHandle dstHnd = GCHandle.Alloc(encodedBytes, GCHandleType.Pinned);
        IntPtr dataPtr = dstHnd.AddrOfPinnedObject();
        ETC1EncoderWrapper.CopyCompressedData(compressor, dataPtr);
        // Same cleanup order as the single-level paths: source pins, then output pin, then
        // compressor.
        for (int i = 0; i < src.mipmapCount; i++)
        {
            if (srcHnd[i].IsAllocated)
            {
                srcHnd[i].Free();
            }
        }
        if (dstHnd.IsAllocated)
        {
            dstHnd.Free();
        }
        ETC1EncoderWrapper.ReleaseCompressor(compressor);

        return encodedBytes;
    }

    /// <summary>
    /// Builds an ETC_RGB4 texture with the source's mip levels from the encoded data. Apply with
    /// makeNoLongerReadable true drops the CPU copy.
    /// </summary>
    public static Texture2D Encode(Texture2D src)
    {
        // Stays null only on the early return when reading a mip level fails.
        Texture2D dst = null;
        
        ETC1EncoderWrapper.InitLibrary();

        GCHandle[] srcHnd = new GCHandle[src.mipmapCount];
        IntPtr[] srcPtrs = new IntPtr[src.mipmapCount];

        try
        {
            for (int i = 0; i < src.mipmapCount; i++)
            {
                Color32[] pixels = src.GetPixels32(i);
                srcHnd[i] = GCHandle.Alloc(pixels, GCHandleType.Pinned);
                srcPtrs[i] = srcHnd[i].AddrOfPinnedObject();
            }
        }
        catch (Exception e)
        {
            for (int i = 0; i < src.mipmapCount; i++)
            {
                if (srcHnd[i].IsAllocated)
                {
                    srcHnd[i].Free();
                }
            }

            return null;
        }

        IntPtr compressor = ETC1EncoderWrapper.GenTextureCompressor(src.width, src.height, src.mipmapCount, srcPtrs);
        Stopwatch sw = new Stopwatch();
        sw.Start();
        ETC1EncoderWrapper.CompressTexture(compressor);
        sw.Stop();
        int totalSize = ETC1EncoderWrapper.GetCompressedDataSize(compressor);
        byte[] encodedBytes = new byte[totalSize];
        GCHandle dstHnd = GCHandle.Alloc(encodedBytes, GCHandleType.Pinned);
        IntPtr dataPtr = dstHnd.AddrOfPinnedObject();
        ETC1EncoderWrapper.CopyCompressedData(compressor, dataPtr);

        // The encoding covers all mip levels, so the texture is created with mipmaps when the source
        // has them. The raw data must match the size of those levels.
        dst = new Texture2D(src.width, src.height, TextureFormat.ETC_RGB4, src.mipmapCount > 1);
        // The ETC_RGB4 texture, with or without mipmaps, expects exactly the byte count the
        // compressor produced for all levels.
        dst.LoadRawTextureData(encodedBytes);
        dst.Apply(false, true);
        dst.name = "ETC1Encoder Default";
        for (int i = 0; i < src.mipmapCount; i++)
        {
            if (srcHnd[i].IsAllocated)
            {
                srcHnd[i].Free();
            }
        }
        if (dstHnd.IsAllocated)
        {
            dstHnd.Free();
        }
        ETC1EncoderWrapper.ReleaseCompressor(compressor);
        return dst;
    }

    /// <summary>
    /// Keeps the top-left block of each 2x2 group of 4x4-pixel ETC1 blocks (8 bytes each), in row
    /// order, without decoding or re-encoding. Example: width 16, height 16 gives a 4x4 block grid;
    /// rows 0 and 2 and columns 0 and 2 are kept, giving 4 blocks, or 32 bytes.
    /// </summary>
    public static byte[] HalfScaleETC1(byte[] etc1blocks, int width, int height)
    {
        // Integer division drops partial blocks, so width 18 counts as 4 blocks and the row stride
        // stays bwidth*8 bytes.
        int bwidth = width / 4;
        int bheight = height / 4;

        using (MemoryStream strm = new MemoryStream())
        {
            int ofs = 0;
            // With an odd count the last row is still kept: bheight 5 visits rows 0, 2 and 4. The
            // x loop behaves the same way.
            for (int y = 0; y < bheight; y += 2)
            {
                for (int x = 0; x < bwidth; x += 2)
                {
                    // x*8 is the byte offset of block x inside the current block row.
                    strm.Write(etc1blocks, ofs + x * 8, 8);
                }
                // The first advance moves ofs to the start of the next block row.
                ofs += bwidth * 8;
                ofs += bwidth * 8; // skip this row of blocks, because we're taking half of the blocks
            }
            return strm.ToArray();
        }
    }
}
