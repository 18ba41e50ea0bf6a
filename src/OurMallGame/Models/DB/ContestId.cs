namespace OurMallGame.Models.DB
{
	/// <summary>
	/// Contests named in data fixes; each value is the contest's id.
	/// </summary>
	public enum ContestId
	{
		Jenny171 = 171,
		Jenny172 = 172,
		Jenny173 = 173,
		Jenny181 = 181,
		Jenny203 = 203,
		Jenny207 = 207,
		Jenny210 = 210,
		Jenny211 = 211,
		AllJenny212 = 212,
		AllJenny213 = 213,
		AllJenny214 = 214,
		Jenny220 = 220,
		Jenny221 = 221,
		Jenny225 = 225,
		Jenny226 = 226,
		Jenny227 = 227,
		Jenny252 = 252,
		Jenny259 = 259,
		Jenny262 = 262,
		Jenny271 = 271,
		Jenny276 = 276,
		Jenny279 = 279,
		Jenny280 = 280,
		Jenny283 = 283
	}
}
