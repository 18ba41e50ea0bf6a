using UnityEngine;

/// <summary>
/// The one scene object of a developer tool: the existing one, or a new GameObject with the
/// component, kept across scenes.
/// </summary>
public static class DevSingleTon<T> where T : MonoBehaviour
{
	private static T _instance;

	public static T Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = Object.FindObjectOfType<T>();
				if (_instance == null)
				{
					var go = new GameObject(typeof(T).Name);
					Object.DontDestroyOnLoad(go);
					_instance = go.AddComponent<T>();
				}
			}
			return _instance;
		}
	}
}
