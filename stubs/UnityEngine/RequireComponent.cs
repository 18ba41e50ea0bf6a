// Stand-in for the Unity engine (UnityEngine.RequireComponent): the components a script needs on its
// object; AddComponent adds those that are missing first.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public RequireComponent(Type requiredComponent)
		{
			Required = requiredComponent;
		}

		internal Type Required { get; private set; }
	}
}
