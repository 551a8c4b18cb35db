using System;
using System.Collections;
using System.Collections.Concurrent;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DraneTro.Unity {

	/// <summary>
	/// Per-frame pump on a hidden object, made on first use and made again once destroyed (a
	/// fresh world drops the old world's handlers and queued calls).
	/// </summary>
	public static class Engine {
		private static EnginePump m_pump;
		private static Action m_update;
		private static readonly ConcurrentQueue<Action> m_queue = new ConcurrentQueue<Action>();

		public static event Action update {
			add { Pump(); m_update += value; }
			remove { m_update -= value; }
		}

		/// <summary>
		/// Thread-safe: the action runs on the next frame's update.
		/// </summary>
		public static void RunOnGameThread(Action action) {
			Pump();
			m_queue.Enqueue(action);
		}

		public static Coroutine StartCoroutine(IEnumerator routine) {
			return Pump().StartCoroutine(routine);
		}

		private static EnginePump Pump() {
			if(m_pump == null) {
				m_update = null;
				m_queue.Clear();
				var go = new GameObject("[Engine]");
				Object.DontDestroyOnLoad(go);
				m_pump = go.AddComponent<EnginePump>();
			}
			return m_pump;
		}

		internal static void Tick() {
			while(m_queue.TryDequeue(out var action)) {
				Safe(action);
			}
			if(m_update != null) {
				foreach(Action handler in m_update.GetInvocationList()) {
					Safe(handler);
				}
			}
		}

		private static void Safe(Action action) {
			try {
				action();
			} catch(Exception e) {
				Debug.LogException(e);
			}
		}
	}

	internal sealed class EnginePump : MonoBehaviour {
		private void Update() {
			Engine.Tick();
		}
	}
}
