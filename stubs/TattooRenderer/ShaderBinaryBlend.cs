// Stand-in for the game's layered texture renderer (ShaderBinaryBlend): the render target's size and
// colour bits.
public class ShaderBinaryBlend
{
	public enum Quality
	{
		R512 = 512,
	}

	public enum Colorbits
	{
		ARGB,
	}
}
