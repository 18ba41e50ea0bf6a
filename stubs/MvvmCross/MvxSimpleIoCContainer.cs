// Stand-in for MvvmCross 3's IoC container (Cirrious.CrossCore.IoC): singletons and constructor
// injection from what is registered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Cirrious.CrossCore.IoC
{
	public class MvxSimpleIoCContainer
	{
		public static MvxSimpleIoCContainer Instance { get; private set; }

		private readonly object _lock = new object();
		private readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();

		/// <summary>Starts a new, empty container (an app's setup does this once per start).</summary>
		public static MvxSimpleIoCContainer Initialize()
		{
			Instance = new MvxSimpleIoCContainer();
			return Instance;
		}

		public void RegisterSingleton<TInterface>(TInterface service) where TInterface : class
		{
			lock (_lock)
				_resolvers[typeof(TInterface)] = () => service;
		}

		public bool CanResolve(Type type)
		{
			lock (_lock)
				return _resolvers.ContainsKey(type);
		}

		public bool TryResolve(Type type, out object resolved)
		{
			Func<object> resolver;
			lock (_lock)
				_resolvers.TryGetValue(type, out resolver);
			resolved = resolver == null ? null : resolver();
			return resolver != null;
		}

		public object Resolve(Type type)
		{
			object resolved;
			if (!TryResolve(type, out resolved))
				throw new InvalidOperationException("Failed to resolve type " + type.FullName);
			return resolved;
		}

		/// <summary>
		/// Makes an instance of the type through the constructor with the most parameters that the
		/// container can all fill.
		/// </summary>
		public object IoCConstruct(Type type)
		{
			var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
				.OrderByDescending(c => c.GetParameters().Length);
			foreach (var constructor in constructors)
			{
				var parameters = constructor.GetParameters();
				if (!parameters.All(p => CanResolve(p.ParameterType)))
					continue;
				var arguments = parameters.Select(p => Resolve(p.ParameterType)).ToArray();
				try
				{
					return constructor.Invoke(arguments);
				}
				catch (TargetInvocationException e)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					throw;
				}
			}
			throw new InvalidOperationException("No constructor of " + type.FullName + " can be filled from the container");
		}
	}
}
