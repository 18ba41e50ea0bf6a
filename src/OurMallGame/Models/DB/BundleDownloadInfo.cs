using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A bundle the catalogue names for download.
	/// </summary>
	[Table("bundle_download_info")]
	public class BundleDownloadInfo : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("bundle_download_info_id")]
		public int BundleDownloadInfoId { get; set; }

		[Column("bundle_name")]
		public string BundleName { get; set; }
	}
}
