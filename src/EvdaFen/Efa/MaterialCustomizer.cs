namespace EvdaFen.Efa
{
	/// <summary>
	/// The material settings of an asset, from its definition file.
	/// </summary>
	public class MaterialCustomizer
	{
		public string AssetId;
	}
}
