// Stand-in for NGUI (NGUITools): the helpers the scripts call.
using UnityEngine;

public static class NGUITools
{
	private static readonly System.Random random = new System.Random();

	/// <summary>A random whole number from min to max, both included.</summary>
	public static int RandomRange(int min, int max)
	{
		lock (random)
			return random.Next(min, max + 1);
	}

	/// <summary>The first T on the object or above it in the hierarchy.</summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		return go == null ? null : go.GetComponentInParent<T>();
	}
}
