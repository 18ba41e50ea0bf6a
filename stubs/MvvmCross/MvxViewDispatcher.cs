// Stand-in for MvvmCross 3's view dispatcher and presenter (Cirrious.MvvmCross.Views). With no
// views, showing does what the view-model loader does: the view model is made through the
// container, Init gets the parameters object, Start runs, and it is kept as shown until it closes;
// closing runs the request's close callback with the closing hint's result.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Cirrious.CrossCore;

namespace Cirrious.MvvmCross.ViewModels
{
	public class MvxViewModelRequest
	{
		public MvxViewModelRequest(Type viewModelType, object parameterValuesObject = null, IMvxBundle presentationValues = null)
		{
			ViewModelType = viewModelType;
			ParameterValuesObject = parameterValuesObject;
			PresentationValues = presentationValues;
		}

		public Type ViewModelType { get; private set; }
		public object ParameterValuesObject { get; private set; }
		public IMvxBundle PresentationValues { get; private set; }
		/// <summary>Run with the close result when the shown view model closes (the Unity presenter's close hook).</summary>
		public Action<object> OnClosed { get; set; }
	}

	public abstract class MvxPresentationHint
	{
	}

	public class MvxClosePresentationHint : MvxPresentationHint
	{
		public MvxClosePresentationHint(IMvxViewModel viewModelToClose, object result = null)
		{
			ViewModelToClose = viewModelToClose;
			Result = result;
		}

		public IMvxViewModel ViewModelToClose { get; private set; }
		public object Result { get; private set; }
	}

	public interface IMvxViewDispatcher
	{
		bool ShowViewModel(MvxViewModelRequest request);
		bool ChangePresentation(MvxPresentationHint hint);
	}

	public class MvxViewDispatcher : IMvxViewDispatcher
	{
		private readonly object _lock = new object();
		private readonly List<KeyValuePair<IMvxViewModel, MvxViewModelRequest>> _shown = new List<KeyValuePair<IMvxViewModel, MvxViewModelRequest>>();

		/// <summary>The view models shown and not yet closed, oldest first.</summary>
		public IList<IMvxViewModel> ShownViewModels
		{
			get
			{
				lock (_lock)
					return _shown.Select(x => x.Key).ToList();
			}
		}

		public bool ShowViewModel(MvxViewModelRequest request)
		{
			var viewModel = (IMvxViewModel)Mvx.IocConstruct(request.ViewModelType);
			lock (_lock)
				_shown.Add(new KeyValuePair<IMvxViewModel, MvxViewModelRequest>(viewModel, request));
			CallInit(viewModel, request.ParameterValuesObject);
			viewModel.Start();
			return true;
		}

		public bool ChangePresentation(MvxPresentationHint hint)
		{
			var close = hint as MvxClosePresentationHint;
			if (close == null)
				return false;
			MvxViewModelRequest request = null;
			lock (_lock)
			{
				var index = _shown.FindIndex(x => ReferenceEquals(x.Key, close.ViewModelToClose));
				if (index < 0)
					return false;
				request = _shown[index].Value;
				_shown.RemoveAt(index);
			}
			if (request.OnClosed != null)
				request.OnClosed(close.Result);
			return true;
		}

		/// <summary>
		/// Calls the view model's Init: the one taking the parameters object's type when one is
		/// given (a new parameters object when none is), else the one without parameters.
		/// </summary>
		private static void CallInit(IMvxViewModel viewModel, object parameters)
		{
			var inits = viewModel.GetType()
				.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.Where(m => m.Name == "Init" && m.GetParameters().Length <= 1)
				.ToList();
			var withParameter = inits.FirstOrDefault(m => m.GetParameters().Length == 1
				&& (parameters == null ? m.GetParameters()[0].ParameterType.GetConstructor(Type.EmptyTypes) != null
					: m.GetParameters()[0].ParameterType.IsInstanceOfType(parameters)));
			try
			{
				if (withParameter != null)
					withParameter.Invoke(viewModel, new[] { parameters ?? Activator.CreateInstance(withParameter.GetParameters()[0].ParameterType) });
				else
				{
					var plain = inits.FirstOrDefault(m => m.GetParameters().Length == 0);
					if (plain != null)
						plain.Invoke(viewModel, null);
				}
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}
	}
}
