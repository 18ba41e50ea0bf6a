// Stand-in for the Unity engine (UnityEngine.MonoBehaviour): a script component whose messages
// (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy ...) the player loop sends,
// and which runs coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> Messages =
			new Dictionary<Type, Dictionary<string, MethodInfo>>();

		internal bool Awoken;
		internal bool Started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var coroutine = new Coroutine(this, routine);
			PlayerLoop.StartCoroutine(coroutine);
			return coroutine;
		}

		public void StopAllCoroutines()
		{
			PlayerLoop.StopCoroutines(this, null);
		}

		/// <summary>Calls the named message method if the script declares one; returns its result.</summary>
		internal object SendMessageTo(string methodName, params object[] args)
		{
			MethodInfo method = FindMessage(GetType(), methodName);
			if (method == null)
				return null;
			return method.Invoke(this, method.GetParameters().Length == 0 ? null : args);
		}

		private static MethodInfo FindMessage(Type type, string methodName)
		{
			lock (Messages)
			{
				Dictionary<string, MethodInfo> methods;
				if (!Messages.TryGetValue(type, out methods))
					Messages[type] = methods = new Dictionary<string, MethodInfo>();
				MethodInfo method;
				if (!methods.TryGetValue(methodName, out method))
				{
					for (Type t = type; t != null && method == null && t != typeof(MonoBehaviour); t = t.BaseType)
						method = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public |
							BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
					methods[methodName] = method;
				}
				return method;
			}
		}
	}
}
