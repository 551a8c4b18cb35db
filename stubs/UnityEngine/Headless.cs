// Stand-in for the Unity engine: the frame loop that plays the engine's part (the only class real Unity lacks).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public static class Headless {
	internal static readonly List<GameObject> s_roots = new List<GameObject>();
	internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
	internal static readonly List<ResourceRequest> s_requests = new List<ResourceRequest>();
	static readonly List<(int kind, Vector2 pos)> s_events = new List<(int, Vector2)>();
	static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
	static bool s_escape;

	public static event Action onFrame;
	public static bool quitRequested { get; internal set; }
	public static IEnumerable<GameObject> roots => s_roots.ToArray();

	public static void PointerDown(float x, float y) => s_events.Add((1, new Vector2(x, y)));
	public static void PointerMove(float x, float y) => s_events.Add((0, new Vector2(x, y)));
	public static void PointerUp(float x, float y) => s_events.Add((2, new Vector2(x, y)));
	public static void PressEscape() => s_escape = true;

	// One frame: time, input (moves up to and including one press or release), finished loads, onFrame,
	// Start, Update, coroutines, LateUpdate.
	public static void Frame(float deltaTime) {
		Time.Advance(deltaTime);
		int button = 0;
		var pos = Input.s_position;
		while(s_events.Count > 0 && button == 0) {
			(button, pos) = s_events[0];
			s_events.RemoveAt(0);
		}
		Input.SetFrame(button == 1, button == 2, pos, s_escape);
		s_escape = false;
		foreach(var r in s_requests) r.isDone = true;
		s_requests.Clear();
		onFrame?.Invoke();
		var all = All<Behaviour>();
		foreach(var b in all) {
			if(!b.m_started && Live(b)) {
				b.m_started = true;
				Call(b, "Start");
			}
		}
		foreach(var b in all) if(b.m_started && Live(b)) Call(b, "Update");
		foreach(var c in s_coroutines.ToArray()) {
			if(c.m_done || c.m_frame == Time.frameCount) continue;
			if(c.m_owner.gameObject.activeInHierarchy) c.Step(); else c.m_done = true;
		}
		s_coroutines.RemoveAll(c => c.m_done);
		foreach(var b in all) if(b.m_started && Live(b)) Call(b, "LateUpdate");
	}

	// Destroys every object (prefab templates stay), clears input, time, the quit flag, loads and the ad plug-in.
	public static void Reset() {
		foreach(var go in s_roots.ToArray()) Destroy(go);
		s_coroutines.Clear();
		s_requests.Clear();
		s_events.Clear();
		s_escape = quitRequested = false;
		Input.SetFrame(false, false, Vector2.zero, false);
		Input.s_held = false;
		Time.Reset();
		Resources.s_cache.Clear();
		GoogleMobileAds.Api.MobileAds.ResetAll();
	}

	static bool Live(Behaviour b) => !b.m_destroyed && b.enabled && b.gameObject.activeInHierarchy;

	internal static List<T> All<T>() {
		var list = new List<T>();
		foreach(var go in s_roots.ToArray()) go.Collect(true, false, list);
		return list;
	}

	// Brings the behaviours under go in line with its state: Awake once when active, OnEnable/OnDisable on changes.
	internal static void Sync(GameObject go) {
		if(go == null || go.m_template) return;
		foreach(var c in go.m_components.ToArray()) {
			if(!(c is Behaviour b) || b.m_destroyed) continue;
			if(!b.m_awoken && go.activeInHierarchy) {
				b.m_awoken = true;
				Call(b, "Awake");
			}
			bool active = go.activeInHierarchy, on = active && b.enabled && !b.m_destroyed;
			if(on == b.m_onEnabled) continue;
			b.m_onEnabled = on;
			// Deactivating an object stops its coroutines; disabling a behaviour does not.
			if(!active) s_coroutines.ForEach(co => co.m_done |= co.m_owner == b);
			Call(b, on ? "OnEnable" : "OnDisable");
		}
		foreach(var t in go.transform.m_children.ToArray()) Sync(t.gameObject);
	}

	internal static void Destroy(Object o) {
		if(o == null || o is Transform) return;
		if(o is GameObject go) {
			foreach(var t in go.transform.m_children.ToArray()) Destroy(t.gameObject);
			foreach(var c in go.m_components.ToArray()) Destroy(c);
			go.m_destroyed = go.transform.m_destroyed = true;
			var p = go.transform.m_parent;
			if(p != null) p.m_children.Remove(go.transform); else s_roots.Remove(go);
			return;
		}
		if(o is Behaviour b) {
			if(b.m_onEnabled) Call(b, "OnDisable");
			b.m_onEnabled = false;
			s_coroutines.ForEach(co => co.m_done |= co.m_owner == b);
		}
		if(o is Component comp) comp.gameObject.m_components.Remove(comp);
		o.m_destroyed = true;
	}

	// Calls the most-derived parameterless method of that name, public or not; an exception is logged, as in Unity.
	static void Call(Behaviour b, string name) {
		var key = (b.GetType(), name);
		if(!s_methods.TryGetValue(key, out var m)) {
			for(var t = key.Item1; m == null && t != typeof(Behaviour); t = t.BaseType) {
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			}
			s_methods[key] = m;
		}
		try {
			m?.Invoke(b, null);
		} catch(TargetInvocationException e) {
			Debug.LogException(e.InnerException);
		}
	}
}
