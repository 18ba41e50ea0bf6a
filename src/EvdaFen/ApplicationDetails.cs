using System;
using System.Linq;

namespace EvdaFen
{
	/// <summary>
	/// The app's folder name on storage and its version, "major.minor.patch". The start sets
	/// CurrentDetails.
	/// </summary>
	public class ApplicationDetails
	{
		public static ApplicationDetails CurrentDetails { get; set; }

		public ApplicationDetails(string folderName, string applicationVersion)
		{
			this.FolderName = folderName;
			this.ApplicationVersion = applicationVersion;
		}

		public string FolderName { get; private set; }

		public string ApplicationVersion { get; private set; }

		/// <summary>
		/// The version's numbers, for example "2.87.1" gives { 2, 87, 1 }.
		/// </summary>
		public int[] GetApplicationVersion()
		{
			return ApplicationVersion.Split('.').Select(Int32.Parse).ToArray();
		}
	}
}
