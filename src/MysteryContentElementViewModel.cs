/*
 * Holds one mystery set content record and its thumbnail, raising change notifications for both.
 * The open command hands this instance to an optional callback. OnMysteryContentChanged reads
 * MysterySetContent to fetch the thumbnail, so it must run after that record is set.
 */
using Cirrious.MvvmCross.ViewModels;
using OurMallGame.Models.DB;
using System;
using System.Windows.Input;

public class MysteryContentElementViewModel : BaseViewModel
{
	private MysterySetContent _MysterySetContent;
	private string _Thumbnail;
	public Action<MysteryContentElementViewModel> OnSelectedCallback;

	protected ICommand _onSelectCommand;

	public MysteryContentElementViewModel()
	{
	}

	public MysterySetContent MysterySetContent
    { 
		get
		{
			return this._MysterySetContent;
		}
		set
        { 
            this._MysterySetContent = value;
            this.RaisePropertyChanged( () => MysterySetContent);
        }
    }

	public string Thumbnail { 
		get
		{
			return this._Thumbnail;
		}
		set
        { 
            this._Thumbnail = value;
            this.RaisePropertyChanged( () => Thumbnail);
        }
    }

	public ICommand OnOpenCommand {
		get {
			// Built on first access and cached in _onSelectCommand, so each read returns the same
			// command.
			return this._onSelectCommand ?? (this._onSelectCommand = new MvxCommand (() => this.OnOpen ()));
		}
	}

	protected void OnOpen ()
	{
		// With no callback assigned, opening does nothing.
		if (this.OnSelectedCallback != null) {
			this.OnSelectedCallback (this);
		}
	}

	public void OnMysteryContentChanged()
	{
		this.Thumbnail = this.UserDataService.GetThumbnail(UserUnlockItem.GetUnlockTypeEnum(this.MysterySetContent.ContentTypeName), this.MysterySetContent.ContentId);
	}
		
}
