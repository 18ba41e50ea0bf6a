using System;

/// <summary>
/// The bundle update's log: each line names the part that wrote it. Messages with arguments are
/// formatted as string.Format does; a message that is no format is written as it is.
/// </summary>
public class BundleUpdateServiceDebugLogger
{
	private readonly string owner;

	public BundleUpdateServiceDebugLogger(object owner)
	{
		this.owner = owner.GetType().Name;
	}

	public void LogWarning(string format, params object[] args)
	{
		UnityEngine.Debug.LogWarning(Line(format, args));
	}

	public void LogError(string format, params object[] args)
	{
		UnityEngine.Debug.LogError(Line(format, args));
	}

	private string Line(string format, object[] args)
	{
		string message = format;
		if (args != null && args.Length > 0)
		{
			try
			{
				message = string.Format(format, args);
			}
			catch (FormatException)
			{
			}
		}
		return string.Format("[{0}] {1}", owner, message);
	}
}
