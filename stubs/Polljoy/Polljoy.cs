// Stand-in for the Polljoy survey SDK: the session and the user types a poll request carries.
namespace EvdaFen.Services.Polljoy
{
	public enum PJUserType
	{
		PJNonPayUser,
		PJPayUser
	}

	public static class Polljoy
	{
		/// <summary>The number of this app session.</summary>
		public static int Session = 1;
	}
}
