/*
 * Maps one row of the bundle_info SQLite table, through sqlite-net attributes, to a struct. It
 * pairs a bundle's name, size and MD5 with one contained file's name, size and MD5, plus tag and
 * type text.
 */
using SQLite;

public struct BundleInfo
{
	public BundleInfo(int bundleInfoId = 0, string bundleName = "", string bundleSize = "", string bundleMd5 = "", 
	                  string fileName = "", string fileSize = "", string fileMd5 = "", string tags = "", string types = ""
	) : this() {
		BundleInfoId = bundleInfoId;
		BundleName = bundleName;
		BundleSize = bundleSize;
		BundleMd5 = bundleMd5;
		FileName = fileName;
		FileSize = fileSize;
		FileMd5 = fileMd5;
		Tags = tags;
		Types = types;
	}
	/// <summary>
	/// Auto-increment ids start at 1, so callers treat a BundleInfoId of 0, the default struct
	/// value, as no row found.
	/// </summary>
	[PrimaryKey, AutoIncrement, Column ("bundle_info_id")]
	public int BundleInfoId { get; set; }
	
	[Column ("bundle_name")]
	public string BundleName { get; set; }
	
	[Column ("bundle_size")]
	public string BundleSize { get; set; }
	
	[Column ("bundle_md5")]
	public string BundleMd5 { get; set; }
	
	[Column ("file_name")]
	public string FileName { get; set; }

	[Column ("file_size")]
	public string FileSize { get; set; }
	
	[Column ("file_md5")]
	public string FileMd5 { get; set; }

	[Column ("tags")]
	public string Tags { get; set; }

	[Column ("types")]
	public string Types { get; set; }
	
}
