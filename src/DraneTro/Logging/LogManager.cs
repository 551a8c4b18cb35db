/*
 * Creates a new logger on every GetLogger call, and sends warnings to the engine's warning log
 * rather than the plain one.
 */
using System;

namespace DraneTro.Logging {

	public interface ILog {
		void Debug(string message);
		void DebugFormat(string format, params object[] args);
		void WarnFormat(string format, params object[] args);
	}

	/// <summary>
	/// Loggers print through the engine's Debug log, prefixed with the logger name.
	/// </summary>
	public static class LogManager {
		/// <summary>
		/// type.Name has no namespace, so same-named types in different namespaces print the same
		/// prefix, such as "[Audio] ".
		/// </summary>
		public static ILog GetLogger(Type type) {
			return new Log(type.Name);
		}

		public static ILog GetLogger(string name) {
			return new Log(name);
		}

		public static ILog GetLogger<T>() {
			return GetLogger(typeof(T));
		}

		private sealed class Log : ILog {
			private readonly string m_prefix;

			public Log(string name) {
				m_prefix = "[" + name + "] ";
			}

			public void Debug(string message) {
				UnityEngine.Debug.Log(m_prefix + message);
			}

			public void DebugFormat(string format, params object[] args) {
				// args go through string.Format, so a literal brace in the format must be doubled
				// or the call throws FormatException.
				Debug(string.Format(format, args));
			}

			public void WarnFormat(string format, params object[] args) {
				UnityEngine.Debug.LogWarning(m_prefix + string.Format(format, args));
			}
		}
	}
}
