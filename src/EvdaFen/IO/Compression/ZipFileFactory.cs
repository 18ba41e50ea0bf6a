namespace EvdaFen.IO.Compression
{
	public static class ZipFileFactory
	{
		/// <summary>
		/// Opens the archive at path; every inflate method reads through DotNetZip.
		/// </summary>
		public static IZipFile Read(InflateMethod inflateMethod, string path)
		{
			return new ZipFile(Ionic.Zip.ZipFile.Read(path));
		}
	}
}
