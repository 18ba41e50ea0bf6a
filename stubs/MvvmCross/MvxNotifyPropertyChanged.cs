// Stand-in for MvvmCross 3's MvxNotifyPropertyChanged (Cirrious.MvvmCross.ViewModels): raises
// INotifyPropertyChanged by name or by property expression, on the main thread.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Cirrious.CrossCore.Core;

namespace Cirrious.MvvmCross.ViewModels
{
	public abstract class MvxNotifyPropertyChanged : MvxMainThreadDispatchingObject, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public static string GetPropertyNameFromExpression<T>(Expression<Func<T>> property)
		{
			var body = property.Body;
			if (body is UnaryExpression)
				body = ((UnaryExpression)body).Operand;
			// A field access passes here as well as a property, unlike MvvmCross, which throws
			// unless the member is a property.
			var member = body as MemberExpression;
			if (member == null)
				throw new ArgumentException("Not a property expression: " + property);
			return member.Member.Name;
		}

		public void RaisePropertyChanged<T>(Expression<Func<T>> property)
		{
			RaisePropertyChanged(GetPropertyNameFromExpression(property));
		}

		public void RaisePropertyChanged(string whichProperty)
		{
			RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));
		}

		public void RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
		{
			InvokeOnMainThread(() =>
			{
				var handler = PropertyChanged;
				if (handler != null)
					handler(this, changedArgs);
			});
		}
	}
}
