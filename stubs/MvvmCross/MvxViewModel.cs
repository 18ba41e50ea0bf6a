// Stand-in for MvvmCross 3's view models (Cirrious.MvvmCross.ViewModels): IMvxViewModel,
// MvxNavigatingObject (the view dispatcher, close) and MvxViewModel, over the view dispatcher.
using System;
using Cirrious.CrossCore;

namespace Cirrious.MvvmCross.ViewModels
{
	public interface IMvxBundle
	{
	}

	public interface IMvxViewModel
	{
		void Start();
	}

	public abstract class MvxNavigatingObject : MvxNotifyPropertyChanged
	{
		/// <summary>The view dispatcher registered in the container; one is made and registered on first use.</summary>
		protected IMvxViewDispatcher ViewDispatcher
		{
			get
			{
				IMvxViewDispatcher dispatcher;
				if (!Mvx.TryResolve(out dispatcher))
				{
					dispatcher = new MvxViewDispatcher();
					Mvx.RegisterSingleton<IMvxViewDispatcher>(dispatcher);
				}
				return dispatcher;
			}
		}

		protected bool Close(IMvxViewModel viewModel)
		{
			return ViewDispatcher.ChangePresentation(new MvxClosePresentationHint(viewModel));
		}
	}

	public abstract class MvxViewModel : MvxNavigatingObject, IMvxViewModel
	{
		public virtual void Start()
		{
		}
	}
}
