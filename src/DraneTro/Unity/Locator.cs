/*
 * Holds services in one static dictionary keyed by type and name, where an unnamed registration
 * uses a null name. Resolve throws InvalidOperationException when that pair is missing.
 */
using System;
using System.Collections.Generic;

namespace DraneTro.Unity {

	/// <summary>
	/// Services by type and optional name; registering again replaces the earlier one.
	/// </summary>
	public static class Locator {
		private static readonly Dictionary<(Type, string), object> m_services = new Dictionary<(Type, string), object>();

		public static void Register<T>(T service) {
			Register(service, null);
		}

		public static void Register<T>(T service, string name) {
			// The key uses the compile-time T, so a service registered as its concrete type is not
			// found by resolving an interface.
			m_services[(typeof(T), name)] = service;
		}

		public static T Resolve<T>() {
			return Resolve<T>(null);
		}

		public static T Resolve<T>(string name) {
			if(!m_services.TryGetValue((typeof(T), name), out var service)) {
				throw new InvalidOperationException("Service not registered: " + typeof(T).Name + (name != null ? " '" + name + "'" : ""));
			}
			return (T)service;
		}

		public static void Clear() {
			m_services.Clear();
		}
	}

	public interface IScene {
	}

	public interface IDroppable {
	}
}
