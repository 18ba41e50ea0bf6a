using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// One entry of the download history: a bundle archive or file name, the md5 it was
	/// downloaded with and its status (a UserBundleHistoryStatus name).
	/// </summary>
	[Table("UserBundleDownloadInfo")]
	public class UserBundleDownloadInfo : IDataAccessObject
	{
		[PrimaryKey]
		[Column("bundle_info_name")]
		public string BundleInfoName { get; set; }

		[Column("md5")]
		public string Md5 { get; set; }

		[Column("status")]
		public string Status { get; set; }
	}
}
