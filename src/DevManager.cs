using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The developer panels: methods marked [DevGUICallBack] on registered objects are listed by title
/// while the manager is visible; a title's button opens or closes its panel, and an open panel is
/// drawn each GUI pass by calling its method.
/// </summary>
public class DevManager : MonoBehaviour
{
	private class Panel
	{
		public object Target;
		public MethodInfo Method;
		public DevGUICallBackAttribute Attribute;
		public bool IsOpen;
	}

	private readonly List<Panel> _panels = new List<Panel>();

	public bool visible;

	void Awake()
	{
		gameObject.name = "DevManager(NGUI)";
		// The console button stays off until cheat mode turns it on.
		gameObject.AddComponent<DebugConsoleButton>().enabled = false;
	}

	/// <summary>Adds the panels of the target; registering the same target again replaces its panels.</summary>
	public void Register(object target)
	{
		_panels.RemoveAll(x => ReferenceEquals(x.Target, target));
		foreach (var method in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			var attribute = (DevGUICallBackAttribute)Attribute.GetCustomAttribute(method, typeof(DevGUICallBackAttribute));
			if (attribute != null && method.GetParameters().Length == 0)
				_panels.Add(new Panel { Target = target, Method = method, Attribute = attribute, IsOpen = attribute.IsOpen });
		}
	}

	void OnGUI()
	{
		if (!visible)
			return;
		foreach (var panel in _panels.ToArray())
		{
			if (GUILayout.Button(panel.Attribute.Title))
				panel.IsOpen = !panel.IsOpen;
			if (!panel.IsOpen)
				continue;
			try
			{
				panel.Method.Invoke(panel.Target, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}
	}
}
