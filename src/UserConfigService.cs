using System.Collections;
using System.Globalization;
using System.Linq;

/// <summary>
/// Typed access to the player's saved settings, kept as text in the user_config table through
/// the current UserDataService. Without a database connection reads give the default and writes
/// are dropped.
/// </summary>
public class UserConfigService
{
	static UserConfigService _Instance;

	public static UserConfigService Instance
	{
		get { return _Instance ?? (_Instance = new UserConfigService()); }
	}

	public string GetString(string key, string defaultValue = "")
	{
		var value = UserDataService.Instance.GetUserConfigValue(key);
		return string.IsNullOrEmpty(value) ? defaultValue : value;
	}

	public void SetString(string key, string value)
	{
		UserDataService.Instance.SetUserConfig(key, value);
	}

	public int GetInt(string key, int defaultValue = 0)
	{
		int value;
		return int.TryParse(GetString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
	}

	public void SetInt(string key, int value)
	{
		SetString(key, value.ToString(CultureInfo.InvariantCulture));
	}

	public float GetFloat(string key, float defaultValue = 0f)
	{
		float value;
		return float.TryParse(GetString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
	}

	public void SetFloat(string key, float value)
	{
		SetString(key, value.ToString("R", CultureInfo.InvariantCulture));
	}

	public bool GetBool(string key, bool defaultValue = false)
	{
		bool value;
		return bool.TryParse(GetString(key), out value) ? value : defaultValue;
	}

	public void SetBool(string key, bool value)
	{
		SetString(key, value.ToString());
	}

	/// <summary>
	/// The list is kept comma-joined; its entries read back as strings.
	/// </summary>
	public ArrayList GetArrayList(string key, ArrayList defaultValue = null)
	{
		var value = GetString(key);
		if (string.IsNullOrEmpty(value))
		{
			return defaultValue;
		}
		return new ArrayList(value.Split(','));
	}

	public void SetArrayList(string key, ArrayList value)
	{
		SetString(key, string.Join(",", value.Cast<object>().Select(x => System.Convert.ToString(x, CultureInfo.InvariantCulture)).ToArray()));
	}
}
