using System;
using System.Collections.Generic;

namespace DraneTro.Async {

	public interface IAtom<T> {
		T value { get; }
		void Update(bool pingAnyway);
	}

	/// <summary>
	/// The value last set through Atom.value, handed to the pull of Atom.New.
	/// </summary>
	public struct AtomNext {
		private readonly object m_value;
		private readonly bool m_hasValue;

		internal AtomNext(object value) {
			m_value = value;
			m_hasValue = true;
		}

		public U GetValueOrDefault<U>(U defaultValue) {
			return m_hasValue ? (U)m_value : defaultValue;
		}
	}

	public delegate T AtomPull<T>(AtomNext next);

	/// <summary>
	/// An atom is active while it has subscribers: changed handlers, or active atoms that read it.
	/// An active atom caches its value and stays subscribed to the atoms its latest evaluation
	/// read; an inactive one recomputes on every read and holds no subscriptions.
	/// </summary>
	public abstract class AtomBase {
		private static List<AtomBase> s_reads;
		private static AtomBase s_reader;

		private readonly List<Action> m_subscribers = new List<Action>();
		private List<AtomBase> m_dependencies = new List<AtomBase>();
		private Action m_onDependencyChanged;
		internal bool m_valid;

		public event Action changed {
			add {
				m_subscribers.Add(value);
				if(m_subscribers.Count == 1) {
					Pull();
					OnActive();
				}
			}
			remove {
				if(!m_subscribers.Remove(value) || m_subscribers.Count > 0) {
					return;
				}
				foreach(var dependency in m_dependencies) {
					dependency.changed -= onDependencyChanged;
				}
				m_dependencies.Clear();
				m_valid = false;
				OnInactive();
			}
		}

		internal bool active {
			get { return m_subscribers.Count > 0; }
		}

		internal abstract void Pull();

		protected virtual void OnActive() {
		}

		protected virtual void OnInactive() {
		}

		/// <summary>
		/// Notes a read by the atom being evaluated; an active reader subscribes at once, so a newly
		/// read atom computes its value only once and caches it.
		/// </summary>
		internal void Read() {
			if(s_reads == null || s_reads.Contains(this)) {
				return;
			}
			s_reads.Add(this);
			if(s_reader.active && !s_reader.m_dependencies.Contains(this)) {
				changed += s_reader.onDependencyChanged;
			}
		}

		private Action onDependencyChanged {
			get { return m_onDependencyChanged ??= () => { m_valid = false; Notify(); }; }
		}

		internal void Notify() {
			foreach(var subscriber in m_subscribers.ToArray()) {
				subscriber();
			}
		}

		/// <summary>
		/// Runs pull noting every atom read; an active atom then follows exactly those.
		/// </summary>
		internal R Evaluate<R>(Func<R> pull) {
			var outerReads = s_reads;
			var outerReader = s_reader;
			var reads = s_reads = new List<AtomBase>();
			s_reader = this;
			try {
				var result = pull();
				m_valid = active;
				return result;
			} finally {
				s_reads = outerReads;
				s_reader = outerReader;
				if(active) {
					foreach(var dependency in m_dependencies) {
						if(!reads.Contains(dependency)) {
							dependency.changed -= onDependencyChanged;
						}
					}
					m_dependencies = reads;
				}
			}
		}
	}

	public class Atom<T> : AtomBase, IAtom<T> {
		private readonly AtomPull<T> m_pull;
		private readonly bool m_pingAnyway;
		private AtomNext m_next;
		private T m_value;
		internal Action<T> m_onSet;

		internal Atom(AtomPull<T> pull, bool pingAnyway) {
			m_pull = pull;
			m_pingAnyway = pingAnyway;
		}

		public T value {
			get {
				Read();
				if(m_valid) {
					return m_value;
				}
				var result = Evaluate(() => m_pull(m_next));
				if(active) {
					m_value = result;
				}
				return result;
			}
			set {
				m_next = new AtomNext(value);
				m_onSet?.Invoke(value);
				Update(m_pingAnyway);
			}
		}

		/// <summary>
		/// Recomputes now and notifies subscribers if the value changed or pingAnyway is set.
		/// </summary>
		public void Update(bool pingAnyway) {
			if(!active) {
				return;
			}
			var old = m_value;
			Pull();
			if(pingAnyway || !EqualityComparer<T>.Default.Equals(old, m_value)) {
				Notify();
			}
		}

		internal override void Pull() {
			m_value = Evaluate(() => m_pull(m_next));
		}
	}

	public abstract class SimpleAtom<T> : Atom<T> {
		protected SimpleAtom(AtomPull<T> pull, bool pingAnyway) : base(pull, pingAnyway) {
		}
	}

	/// <summary>
	/// Reads through the getter and listens to the change event only while active.
	/// </summary>
	public class EventAtomBase<T> : Atom<T> {
		private readonly Action<Action<T>> m_subscribe;
		private readonly Action<Action<T>> m_unsubscribe;
		private readonly Action<T> m_handler;

		protected EventAtomBase(Func<T> getter, Action<Action<T>> subscribe, Action<Action<T>> unsubscribe) : base(_ => getter(), false) {
			m_subscribe = subscribe;
			m_unsubscribe = unsubscribe;
			m_handler = _ => Update(false);
		}

		protected override void OnActive() {
			m_subscribe(m_handler);
		}

		protected override void OnInactive() {
			m_unsubscribe(m_handler);
		}
	}

	public static class Atom {
		public static Atom<T> Value<T>(T value) {
			return new Atom<T>(next => next.GetValueOrDefault(value), false);
		}

		/// <summary>
		/// Lazy: computed on first read; atoms read inside become its dependencies.
		/// </summary>
		public static IAtom<T> Func<T>(System.Func<T> pull) {
			return new Atom<T>(_ => pull(), false);
		}

		public static Atom<T> New<T>(AtomPull<T> pull, bool pingAnyway) {
			return new Atom<T>(pull, pingAnyway);
		}

		/// <summary>
		/// Runs render now and again whenever an atom it read changes, until disposed (for views).
		/// </summary>
		public static IDisposable Track(Action render) {
			return new Tracking(new Atom<bool>(_ => { render(); return true; }, false));
		}

		private sealed class Tracking : IDisposable {
			private readonly Atom<bool> m_atom;

			public Tracking(Atom<bool> atom) {
				m_atom = atom;
				m_atom.changed += Rerun;
			}

			private void Rerun() {
				m_atom.Update(false);
			}

			public void Dispose() {
				m_atom.changed -= Rerun;
			}
		}
	}
}
