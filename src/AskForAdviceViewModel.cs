/*
 * Holds the caption state for the share box. Setting Text or DefaultText also announces FinalText,
 * the value the send command passes on, so bindings stay current. The command is created on first
 * read and then reused.
 */
using System;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;

/// <summary>
/// The share box: a caption the player writes (the default text when left empty) sent to
/// OnSendAdvice.
/// </summary>
public class AskForAdviceViewModel : BaseViewModel
{
	public Action<string> OnSendAdvice;

	private bool _Enabled;
	public bool Enabled
	{
		get { return _Enabled; }
		set
		{
			_Enabled = value;
			RaisePropertyChanged(() => Enabled);
		}
	}

	private string _DefaultText;
	public string DefaultText
	{
		get { return _DefaultText; }
		set
		{
			_DefaultText = value;
			RaisePropertyChanged(() => DefaultText);
			RaisePropertyChanged(() => FinalText);
		}
	}

	private string _DefaultBtnText;
	public string DefaultBtnText
	{
		get { return _DefaultBtnText; }
		set
		{
			_DefaultBtnText = value;
			RaisePropertyChanged(() => DefaultBtnText);
		}
	}

	private string _Text;
	/// <summary>What the player wrote.</summary>
	public string Text
	{
		get { return _Text; }
		set
		{
			_Text = value;
			RaisePropertyChanged(() => Text);
			// FinalText depends on both Text and DefaultText, so each of their setters must
			// announce it too.
			RaisePropertyChanged(() => FinalText);
		}
	}

	public string FinalText
	{
		get { return string.IsNullOrEmpty(Text) ? DefaultText : Text; }
	}

	private ICommand _SendCommand;
	public ICommand SendCommand
	{
		get
		{
			return _SendCommand ?? (_SendCommand = new MvxCommand(() =>
			{
				// Without a listener the send does nothing; FinalText is read at tap time, so an
				// empty Text sends DefaultText.
				if (OnSendAdvice != null)
					OnSendAdvice(FinalText);
			}));
		}
	}
}
