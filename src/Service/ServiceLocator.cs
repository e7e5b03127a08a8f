using System;
using System.Collections.Generic;

namespace GalsaNia.Core.Service
{
	/// <summary>
	/// Finds the one service registered for a type.
	/// </summary>
	public class ServiceLocator
	{
		public static readonly ServiceLocator Instance = new ServiceLocator();

		private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

		/// <summary>
		/// A later service of the same type replaces the earlier one.
		/// </summary>
		public void AddService<T>(T service)
		{
			_services[typeof(T)] = service;
		}

		/// <summary>
		/// Throws KeyNotFoundException when no service of that type is registered.
		/// </summary>
		public T GetService<T>()
		{
			return (T)_services[typeof(T)];
		}
	}
}
