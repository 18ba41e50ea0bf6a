namespace EvdaFen.Imaging
{
	/// <summary>
	/// Called by a decoder once it has read the image header, before the pixels: the source size is
	/// known, and TargetWidth/TargetHeight may still be set.
	/// </summary>
	public delegate void OnHeaderReady(TextureDecoder decoder);
}
