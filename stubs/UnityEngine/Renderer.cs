// Stand-in for the Unity engine (UnityEngine.Renderer): the part that draws an object. Nothing is
// drawn: it holds whether it is enabled, its material and the property block values set on it.
namespace UnityEngine
{
	public class Renderer : Component
	{
		private readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

		private Material instance;

		public bool enabled { get; set; } = true;

		public Material sharedMaterial { get; set; }

		/// <summary>The renderer's own copy of its shared material, made on first use.</summary>
		public Material material
		{
			get
			{
				if (sharedMaterial != null && !ReferenceEquals(sharedMaterial, instance))
					sharedMaterial = instance = new Material(sharedMaterial);
				return sharedMaterial;
			}
		}

		/// <summary>Copies the block's values onto this renderer; null takes them all off.</summary>
		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			block.CopyFrom(properties);
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.CopyFrom(block);
		}
	}
}
