using UnityEngine;

namespace UnityExtensions
{
	public static class GameObjectExtensions
	{
		/// <summary>
		/// The first object named childName anywhere below gameObject (depth first, inactive ones
		/// included), or null.
		/// </summary>
		public static GameObject FindChild(this GameObject gameObject, string childName)
		{
			foreach (Transform child in gameObject.transform)
			{
				if (child.name == childName)
				{
					return child.gameObject;
				}
				GameObject found = child.gameObject.FindChild(childName);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}
}
