using System;

/// <summary>
/// Marks a method that draws one developer panel with GUILayout; DevManager lists it under the
/// title, in a window of the given size and position.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class DevGUICallBackAttribute : Attribute
{
	public DevGUICallBackAttribute(string title, float width, float height, float x = 0f, float y = 0f, bool isOpen = false)
	{
		Title = title;
		Width = width;
		Height = height;
		X = x;
		Y = y;
		IsOpen = isOpen;
	}

	public string Title { get; private set; }
	public float Width { get; private set; }
	public float Height { get; private set; }
	public float X { get; private set; }
	public float Y { get; private set; }
	/// <summary>Whether the panel starts open.</summary>
	public bool IsOpen { get; private set; }
}
