// Stand-in for MvvmCross 3's commands (Cirrious.MvvmCross.ViewModels): ICommand over delegates.
using System;
using System.Windows.Input;

namespace Cirrious.MvvmCross.ViewModels
{
	public class MvxCommand : ICommand
	{
		private readonly Action _execute;
		private readonly Func<bool> _canExecute;

		public MvxCommand(Action execute, Func<bool> canExecute = null)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		/// <summary>
		/// Handlers are dropped, so CanExecuteChanged never fires, unlike MvvmCross, where
		/// RaiseCanExecuteChanged raises it.
		/// </summary>
		public event EventHandler CanExecuteChanged { add { } remove { } }

		public bool CanExecute()
		{
			return _canExecute == null || _canExecute();
		}

		public bool CanExecute(object parameter)
		{
			return CanExecute();
		}

		public void Execute()
		{
			if (CanExecute())
				_execute();
		}

		public void Execute(object parameter)
		{
			Execute();
		}
	}

	public class MvxCommand<T> : ICommand
	{
		private readonly Action<T> _execute;
		private readonly Func<T, bool> _canExecute;

		public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		/// <summary>
		/// As in the plain command, handlers are dropped and the event never fires.
		/// </summary>
		public event EventHandler CanExecuteChanged { add { } remove { } }

		public bool CanExecute(object parameter)
		{
			return _canExecute == null || _canExecute((T)Convert(parameter));
		}

		public void Execute(object parameter)
		{
			if (CanExecute(parameter))
				_execute((T)Convert(parameter));
		}

		/// <summary>A missing parameter becomes the type's default; a value of another type is converted to T.</summary>
		private static object Convert(object parameter)
		{
			if (parameter == null)
				return default(T);
			if (parameter is T)
				return parameter;
			var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			if (type.IsEnum)
				return Enum.ToObject(type, parameter);
			return System.Convert.ChangeType(parameter, type);
		}
	}
}
