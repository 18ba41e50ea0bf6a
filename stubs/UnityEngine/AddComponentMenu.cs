// Stand-in for the Unity engine (UnityEngine.AddComponentMenu): where the editor lists a script in
// its Add Component menu; nothing reads it here.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
			componentMenu = menuName;
		}

		public string componentMenu { get; private set; }
	}
}
