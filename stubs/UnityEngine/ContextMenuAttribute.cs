// Stand-in for the Unity engine (UnityEngine.ContextMenuAttribute): marks a method the editor's
// inspector offers in a component's context menu; here the tests call such methods directly.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContextMenuAttribute : Attribute
	{
		public ContextMenuAttribute(string itemName)
		{
			menuItem = itemName;
		}

		public string menuItem { get; private set; }
	}
}
