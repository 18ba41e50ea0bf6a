/*
 * Init loads the slideshow's slides, falling back to an empty list when none come back, and starts
 * at index 0; the SlideIndex setter announces both itself and CurrentSlide, so views bound to
 * either refresh together. The status bar that Init hides is set back to Normal in DoClose.
 */
using System.Collections.Generic;
using OurMallGame.Models.DB;

/// <summary>
/// A character's dialog: the slides of a slideshow, shown from the first.
/// With AutoSwitchStatusBar the status bar is hidden while the dialog shows.
/// </summary>
public class SingleAvatarDialogViewModel : BaseViewModel
{
	public class Parameters
	{
		public int SlideShowId { get; set; }
		public bool AutoSwitchStatusBar { get; set; }
	}

	public Parameters Parameter { get; private set; }

	public IList<Slide> Slides { get; private set; }

	private int _SlideIndex;
	public int SlideIndex
	{
		get { return _SlideIndex; }
		private set
		{
			_SlideIndex = value;
			RaisePropertyChanged(() => SlideIndex);
			RaisePropertyChanged(() => CurrentSlide);
		}
	}

	public Slide CurrentSlide
	{
		// An index at or past the end, as with no slides, gives null instead of throwing.
		get { return SlideIndex < Slides.Count ? Slides[SlideIndex] : null; }
	}

	public void Init(Parameters parameters)
	{
		Parameter = parameters;
		Slides = UserDataService.GetSlideListBySlideshowId(parameters.SlideShowId) ?? new List<Slide>();
		SlideIndex = 0;
		if (parameters.AutoSwitchStatusBar)
			GameController.Instance.StatusBarViewModel.SetStatus(StatusBarViewModel.StatusBarType.None);
	}

	protected override bool DoClose()
	{
		if (Parameter != null && Parameter.AutoSwitchStatusBar)
			GameController.Instance.StatusBarViewModel.SetStatus(StatusBarViewModel.StatusBarType.Normal);
		return base.DoClose();
	}
}
