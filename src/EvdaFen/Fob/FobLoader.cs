using System.IO;
using System.Text;

namespace EvdaFen.Fob
{
	/// <summary>
	/// Reads a .fob file of an .efa archive: a mesh or an animation. Its first line names the kind
	/// ("mesh" or "animation"); the bytes after it are the data.
	/// </summary>
	public class FobLoader
	{
		public string Filename;

		/// <summary>
		/// Whether the animation's curves get smoothed tangents when clips are made of it.
		/// </summary>
		public bool SmoothAnimationTangents;

		public bool isAnimation;

		public byte[] Data;

		public void Parse(Stream stream)
		{
			var kind = new StringBuilder();
			int b;
			while ((b = stream.ReadByte()) >= 0 && b != '\n')
			{
				kind.Append((char)b);
			}
			this.isAnimation = kind.ToString().Trim() == "animation";
			using (var data = new MemoryStream())
			{
				stream.CopyTo(data);
				this.Data = data.ToArray();
			}
		}
	}
}
