// Stand-in for Prime31's Etcetera plug-in: the events of its native dialogs (none is ever answered
// here, so they never fire).
using System;

namespace Prime31
{
	public static class EtceteraAndroidManager
	{
		public static event Action<string> promptFinishedWithTextEvent;
	}
}
