// Stand-in for the Polljoy survey SDK: a poll and the reward for answering it.
namespace EvdaFen.Services.Polljoy
{
	public class PJPoll
	{
		public string PollText = string.Empty;
		public string VirtualCurrency = string.Empty;
		public int VirtualAmount;
	}
}
