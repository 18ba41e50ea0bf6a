using System.IO;
using System.Xml.Linq;

namespace EvdaFen.Efa
{
	/// <summary>
	/// Reads an asset's definition file, an XML document such as
	/// &lt;Asset&gt;&lt;SmoothTangents&gt;true&lt;/SmoothTangents&gt;&lt;/Asset&gt;.
	/// </summary>
	public class AssetXMLParser
	{
		public MaterialCustomizer MaterialCustomizer { get; private set; }

		/// <summary>
		/// Whether the asset's meshes and animations get smoothed tangents; false when not given.
		/// </summary>
		public bool SmoothTangents { get; private set; }

		public void Parse(Stream stream)
		{
			XElement root = XDocument.Load(stream).Root;
			XElement smoothTangents = root.Element("SmoothTangents");
			this.SmoothTangents = smoothTangents != null && (bool)smoothTangents;
			this.MaterialCustomizer = new MaterialCustomizer();
		}
	}
}
