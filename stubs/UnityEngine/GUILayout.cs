// Stand-in for the Unity engine (UnityEngine.GUILayout, GUILayoutOption): immediate-mode controls
// that draw nothing. A button answers not pressed unless PressButton (not Unity API; the host or a
// test plays the user's part) asked for a button with that text, which the next such button then
// reports pressed once. Text fields give back their text, cut to the maximum length.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
		internal GUILayoutOption(string name, float value)
		{
			Name = name;
			Value = value;
		}

		internal string Name { get; private set; }
		internal float Value { get; private set; }
	}

	public static class GUILayout
	{
		private static readonly List<string> pressed = new List<string>();

		/// <summary>Not Unity API: the next button drawn with this text reports one press.</summary>
		public static void PressButton(string text)
		{
			lock (pressed)
				pressed.Add(text);
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			lock (pressed)
				return pressed.Remove(text);
		}

		public static void Label(string text, params GUILayoutOption[] options)
		{
		}

		public static string TextField(string text, int maxLength, params GUILayoutOption[] options)
		{
			if (text != null && text.Length > maxLength)
				return text.Substring(0, maxLength);
			return text;
		}

		public static GUILayoutOption Height(float height)
		{
			return new GUILayoutOption("Height", height);
		}
	}
}
