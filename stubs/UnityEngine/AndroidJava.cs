// Stand-in for the Unity engine (UnityEngine.AndroidJavaObject, AndroidJavaClass, AndroidJNI): the Java
// bridge of an Android device, which is not here: there is nothing to call, so every use throws.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public void Dispose()
		{
		}

		public AndroidJavaObject(string className, params object[] args)
		{
			throw AndroidJNI.NotHere();
		}

		public T Call<T>(string methodName, params object[] args)
		{
			throw AndroidJNI.NotHere();
		}

		public void CallStatic(string methodName, params object[] args)
		{
			throw AndroidJNI.NotHere();
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			throw AndroidJNI.NotHere();
		}

		public T GetStatic<T>(string fieldName)
		{
			throw AndroidJNI.NotHere();
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread()
		{
			throw NotHere();
		}

		public static int DetachCurrentThread()
		{
			throw NotHere();
		}

		internal static Exception NotHere()
		{
			return new InvalidOperationException("There is no Android Java VM on this device.");
		}
	}
}
