using System;

namespace EvdaFen.WebService
{
	/// <summary>
	/// What a check for update asks the server for. Platform, texture and image quality also name
	/// the files the bundle update keeps ("ggl-hd_pvretc1-2x").
	/// </summary>
	public class CheckForUpdateSettings
	{
		/// <summary>The build platform (EvdaFen.BuildPlatform.Platform); its name is what the server knows.</summary>
		public Enum Platform;

		public BundleUpdateService.TextureQuality TextureQuality;

		public BundleUpdateService.ImageQuality ImageQuality;

		public BundleUpdateService.VersionHashMode VersionHashMode;

		/// <summary>Asks for the bundles of "major.minor" of the app's version, whatever its later parts.</summary>
		public bool IgnoreMinorVersion;

		public GeneralBundleUpdateServiceWebService.RequestMethods RequestMethod;

		/// <summary>"ggl-hd_pvretc1-2x"</summary>
		public string FileSuffix
		{
			get { return string.Format("{0}-{1}-{2}", Platform, TextureQuality, ImageQuality.ToString().TrimStart('_')); }
		}
	}
}
