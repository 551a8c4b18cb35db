// Stand-in for the Unity engine: the small namespaces UnityEngine.Events, .EventSystems, .SceneManagement and .Analytics.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events {
	public delegate void UnityAction();

	[Serializable]
	public class UnityEvent {
		[NonSerialized] readonly List<UnityAction> m_calls = new List<UnityAction>();
		public void AddListener(UnityAction call) => m_calls.Add(call);
		public void RemoveListener(UnityAction call) => m_calls.Remove(call);
		public void Invoke() { foreach(var c in m_calls.ToArray()) c(); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> {
		/// <summary>
		/// Invoke here calls nothing, and listeners cannot be added, unlike Unity, where each added
		/// listener is called with the argument.
		/// </summary>
		public void Invoke(T0 arg0) { }
	}
}

namespace UnityEngine.EventSystems {
	public class UIBehaviour : MonoBehaviour { }

	// No UI raycasts headless: the pointer is never over a UI object.
	public class EventSystem : UIBehaviour {
		public static EventSystem current { get; set; } = new EventSystem();
		public bool IsPointerOverGameObject() => false;
		public bool IsPointerOverGameObject(int pointerId) => false;
	}
}

namespace UnityEngine.SceneManagement {
	public static class SceneManager {
		/// <summary>
		/// The scene name is only logged, unlike Unity, which loads that scene.
		/// </summary>
		public static void LoadScene(string sceneName) => Debug.Log("SceneManager.LoadScene " + sceneName);
	}
}

namespace UnityEngine.Analytics {
	public enum AnalyticsResult { Ok }

	public static class Analytics {
		public static AnalyticsResult CustomEvent(string customEventName) => CustomEvent(customEventName, null);
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) {
			var data = eventData == null ? "" : " {" + string.Join(",", eventData.Select(p => p.Key + "=" + p.Value)) + "}";
			Console.WriteLine("[analytics] " + customEventName + data);
			return AnalyticsResult.Ok;
		}
	}
}
