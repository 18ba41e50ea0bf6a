namespace EvdaFen.Imaging
{
	/// <summary>
	/// The pixel-format numbers of a PVR v3 header (its 64-bit pixel format field, for the compressed
	/// formats) that PvrDecoder reads.
	/// </summary>
	public enum PixelFormat : ulong
	{
		PVRTCI_2bpp_RGB = 0,
		PVRTCI_2bpp_RGBA = 1,
		PVRTCI_4bpp_RGB = 2,
		PVRTCI_4bpp_RGBA = 3,
		ETC1 = 6,
		BC1 = 7,
		BC3 = 11,
		ETC2_RGB = 22,
		ETC2_RGBA = 23,
		ETC2_RGB_A1 = 24
	}
}
