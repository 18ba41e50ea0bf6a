/*
 * Declares the native ETC1 encoder's entry points with Cdecl calling, plus a public InitLibrary
 * that forwards to the private init entry. A compressor is an opaque pointer: create it, compress
 * it, ask its size, copy its data out, then release it. ETC1Encoder calls them in that order.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public static class ETC1EncoderWrapper
{
    private const string DllName = "ETC1EncoderWP";

    [DllImport("ETC1EncoderWP", CallingConvention = CallingConvention.Cdecl, EntryPoint = "InitLibrary_ETC1")]
    private static extern void InitLibrary_ETC1();

    /// <summary>
    /// data is marshalled as an array of native addresses, one per mip level; ETC1Encoder always
    /// passes an array whose length equals mipmapCount.
    /// </summary>
    [DllImport("ETC1EncoderWP", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GenTextureCompressor")]
    public static extern IntPtr GenTextureCompressor(int width, int height, int mipmapCount, IntPtr[] data);

    [DllImport("ETC1EncoderWP", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CompressTexture")]
    public static extern void CompressTexture(IntPtr compressor);

    [DllImport("ETC1EncoderWP", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CompressTextureAlpha")]
    public static extern void CompressTextureAlpha(IntPtr compressor);

    [DllImport("ETC1EncoderWP", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetCompressedDataSize")]
    public static extern int GetCompressedDataSize(IntPtr compressor);

    /// <summary>
    /// dest must point to at least GetCompressedDataSize bytes. The int result is not read by
    /// ETC1Encoder, and neither is ReleaseCompressor's.
    /// </summary>
    [DllImport("ETC1EncoderWP", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CopyCompressedData")]
    public static extern int CopyCompressedData(IntPtr compressor, IntPtr dest);

    [DllImport("ETC1EncoderWP", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ReleaseCompressor")]
    public static extern int ReleaseCompressor(IntPtr compressor);

    public static void InitLibrary()
    {
        InitLibrary_ETC1();
    }
}
