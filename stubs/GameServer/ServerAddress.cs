// Stand-in for the game's server hosts: the one setting that points every server address written
// in the code at this machine. The environment variable OMG_SERVER_URL names a base address
// (scheme, host and port, e.g. http://127.0.0.1:8780) that replaces those of each request's
// address; addresses already on this machine are left as they are.
using System;

public static class ServerAddress
{
	public const string Variable = "OMG_SERVER_URL";
	public const string Default = "http://127.0.0.1:8780";

	public static string BaseAddress
	{
		get
		{
			string value = Environment.GetEnvironmentVariable(Variable);
			return string.IsNullOrEmpty(value) ? Default : value;
		}
	}

	/// <summary>
	/// "http://bundles.example/omg/a.bun" becomes "http://127.0.0.1:8780/omg/a.bun" with the
	/// default base; path and query stay.
	/// </summary>
	public static string Resolve(string url)
	{
		Uri uri;
		if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) || uri.IsLoopback)
			return url;
		var target = new Uri(BaseAddress);
		return new UriBuilder(uri) { Scheme = target.Scheme, Host = target.Host, Port = target.Port }.Uri.AbsoluteUri;
	}
}
