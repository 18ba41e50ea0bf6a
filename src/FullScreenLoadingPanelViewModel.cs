using System;

/// <summary>
/// A loading cover over the whole screen: it runs the callback that does the loading in the next
/// frame, then closes.
/// </summary>
public class FullScreenLoadingPanelViewModel : BaseViewModel
{
	public enum LoadType
	{
	}

	public class Parameters
	{
		public LoadType LoadType { get; set; }
		public int Id { get; set; }
		public Action Callback { get; set; }
	}

	public Parameters Parameter { get; private set; }

	public void Init(Parameters parameters)
	{
		Parameter = parameters;
	}

	public override void Start()
	{
		GameController.Instance.DelayFrame(1, () =>
		{
			if (Parameter.Callback != null)
				Parameter.Callback();
			DoClose();
		});
	}
}
