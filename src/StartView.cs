using UnityEngine;

/// <summary>
/// The loading screen, bound to StartViewModel: once the bundle update has finished it runs the
/// view model's PostInitCommand, which enters the game.
/// </summary>
public class StartView : MonoBehaviour
{
	public StartViewModel ViewModel;

	private bool _posted;

	void Update()
	{
		if (!_posted && ViewModel != null && ViewModel.FinishBundleUpdate)
		{
			_posted = true;
			ViewModel.PostInitCommand.Execute(null);
		}
	}
}
