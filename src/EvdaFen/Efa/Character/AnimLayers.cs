using System;

namespace EvdaFen.Efa.Character
{
	/// <summary>
	/// The layers of a character's animation, one bit each.
	/// </summary>
	[Flags]
	public enum AnimLayers : ushort
	{
		All = ushort.MaxValue
	}
}
