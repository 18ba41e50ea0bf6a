// Stand-in for the Polljoy survey SDK: what receives the answer of a poll request.
namespace EvdaFen.Services.Polljoy
{
	public interface PolljoyDelegate
	{
		void PollNotAvailable(string reason);
	}
}
