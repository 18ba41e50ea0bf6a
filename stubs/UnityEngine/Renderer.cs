// Stand-in for the Unity engine (UnityEngine.Renderer): the part that draws an object. Nothing is
// drawn: it holds whether it is enabled and the property block values set on it.
namespace UnityEngine
{
	public class Renderer : Component
	{
		private readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

		public bool enabled { get; set; } = true;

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
