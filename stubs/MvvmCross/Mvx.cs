// Stand-in for MvvmCross 3 (Cirrious.CrossCore): the static IoC front door Mvx, over the simple container.
using System;
using Cirrious.CrossCore.IoC;

namespace Cirrious.CrossCore
{
	public static class Mvx
	{
		private static MvxSimpleIoCContainer Container
		{
			// A container is made here on first use, where MvvmCross fails until its setup has
			// made one.
			get { return MvxSimpleIoCContainer.Instance ?? MvxSimpleIoCContainer.Initialize(); }
		}

		public static void RegisterSingleton<TInterface>(TInterface service) where TInterface : class
		{
			Container.RegisterSingleton<TInterface>(service);
		}

		public static T Resolve<T>() where T : class
		{
			return (T)Container.Resolve(typeof(T));
		}

		public static bool TryResolve<T>(out T resolved) where T : class
		{
			object result;
			var found = Container.TryResolve(typeof(T), out result);
			resolved = (T)result;
			return found;
		}

		public static bool CanResolve<T>() where T : class
		{
			return Container.CanResolve(typeof(T));
		}

		public static object IocConstruct(Type type)
		{
			return Container.IoCConstruct(type);
		}
	}
}
