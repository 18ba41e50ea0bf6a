// Stand-in for Prime31's Etcetera plug-in (native Android dialogs): a prompt has no device screen to
// show on, so it is only kept as the open prompt and never answered.
namespace Prime31
{
	public static class EtceteraAndroid
	{
		/// <summary>The title of the prompt last asked for, or null.</summary>
		public static string OpenPromptTitle { get; private set; }

		public static void showAlertPrompt(string title, string message, string promptHint, string promptText, string positiveButton, string negativeButton)
		{
			OpenPromptTitle = title;
			UnityEngine.Debug.Log("Etcetera prompt (no screen to show it): " + title);
		}
	}
}
