// Stand-in for MvvmCross 3 (Cirrious.CrossCore): the static IoC front door Mvx, over the simple container.
using System;
using Cirrious.CrossCore.IoC;

namespace Cirrious.CrossCore
{
	public static class Mvx
	{
		private static MvxSimpleIoCContainer Container
		{
			get { return MvxSimpleIoCContainer.Instance ?? MvxSimpleIoCContainer.Initialize(); }
		}

		public static void RegisterSingleton<TInterface>(TInterface service) where TInterface : class
		{
			Container.RegisterSingleton<TInterface>(service);
		}

		public static void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
		{
			Container.RegisterSingleton<TInterface>(constructor);
		}

		public static void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface
		{
			Container.RegisterType(typeof(TInterface), typeof(TType));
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

		public static T IocConstruct<T>() where T : class
		{
			return (T)Container.IoCConstruct(typeof(T));
		}

		public static object IocConstruct(Type type)
		{
			return Container.IoCConstruct(type);
		}
	}
}
