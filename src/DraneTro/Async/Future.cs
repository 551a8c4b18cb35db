using System;
using System.Collections.Generic;
using DraneTro.Unity;
using UnityEngine;

namespace DraneTro.Async {

	/// <summary>
	/// A result that arrives later. Steps added to a finished future run at once; a failure skips
	/// every later Then step and reaches Catch and WhenComplete.
	/// </summary>
	public class Future {
		private bool m_done;
		private Exception m_error;
		private List<Action> m_callbacks;

		internal void Finish(Exception error) {
			if(m_done) {
				return;
			}
			m_done = true;
			m_error = error;
			var callbacks = m_callbacks;
			m_callbacks = null;
			if(callbacks != null) {
				foreach(var callback in callbacks) {
					callback();
				}
			}
		}

		internal virtual void Adopt(Future source) {
			Finish(source.m_error);
		}

		internal void OnDone(Action callback) {
			if(m_done) {
				callback();
			} else {
				(m_callbacks ??= new List<Action>()).Add(callback);
			}
		}

		/// <summary>
		/// Runs step once this succeeds; the result then follows the future the step returns.
		/// </summary>
		internal R Step<R>(R result, Func<Future> step) where R : Future {
			OnDone(() => {
				if(m_error != null) {
					result.Finish(m_error);
					return;
				}
				Follow(result, step);
			});
			return result;
		}

		private static R Follow<R>(R result, Func<Future> step) where R : Future {
			Future next;
			try {
				next = step();
			} catch(Exception e) {
				result.Finish(e);
				return result;
			}
			next.OnDone(() => result.Adopt(next));
			return result;
		}

		public static Future Value() {
			var future = new Future();
			future.Finish(null);
			return future;
		}

		public static Future<T> Value<T>(T value) {
			var future = new Future<T>();
			future.Complete(value);
			return future;
		}

		public static Future Error(Exception error) {
			var future = new Future();
			future.Finish(error);
			return future;
		}

		public static Future<T> Error<T>(Exception error) {
			var future = new Future<T>();
			future.Finish(error);
			return future;
		}

		public static Future Run(Action action) {
			return Follow(new Future(), () => { action(); return Value(); });
		}

		public static Future Run(Func<Future> action) {
			return Follow(new Future(), action);
		}

		public static Future<T> Run<T>(Func<Future<T>> action) {
			return Follow(new Future<T>(), action);
		}

		public static Future Sync(Action action) {
			return Run(action);
		}

		public static Future<T> Sync<T>(Func<T> action) {
			return Follow(new Future<T>(), () => Value(action()));
		}

		/// <summary>
		/// Completes after the given seconds of engine frames.
		/// </summary>
		public static Future Delayed(float seconds) {
			var completer = new Completer();
			Timer.Delayed(seconds, completer.Complete);
			return completer.future;
		}

		public Future Then(Action action) {
			return Step(new Future(), () => { action(); return Value(); });
		}

		public Future Then(Func<Future> action) {
			return Step(new Future(), action);
		}

		public Future<U> Then<U>(Func<Future<U>> action) {
			return Step(new Future<U>(), action);
		}

		public Future WhenComplete(Action action) {
			var result = new Future();
			OnDone(() => {
				try {
					action();
				} catch(Exception e) {
					result.Finish(e);
				}
				result.Adopt(this);
			});
			return result;
		}

		public Future Catch<TException>(Action<TException> handler) where TException : Exception {
			var result = new Future();
			OnDone(() => {
				if(m_error is TException ex) {
					Follow(result, () => { handler(ex); return Value(); });
				} else {
					result.Adopt(this);
				}
			});
			return result;
		}
	}

	public class Future<T> : Future {
		private T m_value;

		internal void Complete(T value) {
			m_value = value;
			Finish(null);
		}

		internal override void Adopt(Future source) {
			if(source is Future<T> typed) {
				m_value = typed.m_value;
			}
			base.Adopt(source);
		}

		public Future Then(Action<T> action) {
			return Step(new Future(), () => { action(m_value); return Value(); });
		}

		public Future Then(Func<T, Future> action) {
			return Step(new Future(), () => action(m_value));
		}

		public Future<U> Then<U>(Func<T, Future<U>> action) {
			return Step(new Future<U>(), () => action(m_value));
		}

		/// <summary>
		/// A parameterless step on a valued future passes the value on. C# binds every
		/// parameterless lambda here, so a returned future is not awaited.
		/// </summary>
		public new Future<T> Then(Action action) {
			return Step(new Future<T>(), () => { action(); return this; });
		}
	}

	public class Completer {
		public Future future { get; } = new Future();

		public void Complete() {
			future.Finish(null);
		}
	}

	public class Completer<T> {
		public Future<T> future { get; } = new Future<T>();

		public void Complete(T value) {
			future.Complete(value);
		}
	}

	public static class FutureUtils {
		/// <summary>
		/// Absorbs OperationCanceledException, so a cancelled chain ends quietly.
		/// </summary>
		public static Future CatchCancel(Future future) {
			return future.Catch((OperationCanceledException e) => { });
		}
	}

	/// <summary>
	/// Calls an action after a delay in seconds of engine frames (unscaled time); Dispose cancels it.
	/// </summary>
	public class Timer : IDisposable {
		private float m_left;
		private Action m_action;

		public static Timer Delayed(float seconds, Action action) {
			var timer = new Timer { m_left = seconds, m_action = action };
			Engine.update += timer.Tick;
			return timer;
		}

		public static Timer Run(Action action) {
			return Delayed(0f, action);
		}

		private void Tick() {
			m_left -= Time.unscaledDeltaTime;
			if(m_left > 0f || m_action == null) {
				return;
			}
			var action = m_action;
			Dispose();
			action();
		}

		public void Dispose() {
			m_action = null;
			Engine.update -= Tick;
		}
	}
}
