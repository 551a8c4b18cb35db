// Stand-in for the Unity engine: objects, game objects, components, transforms and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Object {
	[NonSerialized] internal bool m_destroyed;
	[NonSerialized] string m_name;
	public virtual string name { get => m_name; set => m_name = value; }
	// A destroyed object compares equal to null, as in Unity.
	public static bool operator ==(Object a, Object b) {
		bool an = (object)a == null || a.m_destroyed, bn = (object)b == null || b.m_destroyed;
		return an || bn ? an && bn : ReferenceEquals(a, b);
	}
	public static bool operator !=(Object a, Object b) => !(a == b);
	public override bool Equals(object o) => ReferenceEquals(this, o);
	public override int GetHashCode() => base.GetHashCode();
	public static void Destroy(Object o) => Headless.Destroy(o);
	/// <summary>
	/// DontDestroyOnLoad does nothing here, unlike Unity, which keeps the object alive when another
	/// scene is loaded.
	/// </summary>
	public static void DontDestroyOnLoad(Object o) { }
	public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object {
		if(original == null) throw new ArgumentException("The Object you want to instantiate is null.");
		return (T)Prefabs.Clone(original, parent, instantiateInWorldSpace);
	}
}

public sealed class GameObject : Object {
	internal readonly List<Component> m_components = new List<Component>();
	internal bool m_active = true, m_template;
	public Transform transform { get; }
	// Every object gets a RectTransform.
	public GameObject(string name) {
		this.name = name;
		transform = new RectTransform { m_gameObject = this };
		m_components.Add(transform);
		Headless.s_roots.Add(this);
	}
	public bool activeSelf => m_active;
	public bool activeInHierarchy {
		get {
			for(var t = transform; ; t = t.m_parent) {
				if(!t.m_gameObject.m_active) return false;
				if(t.m_parent == null) return !t.m_gameObject.m_template && !m_destroyed;
			}
		}
	}
	public void SetActive(bool value) {
		if(m_active == value) return;
		m_active = value;
		Headless.Sync(this);
	}
	public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
	public Component AddComponent(Type type) {
		var c = (Component)Activator.CreateInstance(type, true);
		c.m_gameObject = this;
		m_components.Add(c);
		Headless.Sync(this);
		return c;
	}
	public T GetComponent<T>() => m_components.Find(c => c is T) is T t ? t : default(T);
	public T GetComponentInChildren<T>(bool includeInactive = false) {
		var l = Collect<T>(true, includeInactive);
		return l.Count > 0 ? l[0] : default(T);
	}
	public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Collect<T>(true, includeInactive).ToArray();
	internal List<T> Collect<T>(bool deep, bool includeInactive, List<T> list = null) {
		list = list ?? new List<T>();
		if(deep && !includeInactive && !activeInHierarchy) return list;
		foreach(var c in m_components) if(c is T t) list.Add(t);
		if(deep) foreach(var t in transform.m_children.ToArray()) t.m_gameObject.Collect(true, includeInactive, list);
		return list;
	}
}

public class Component : Object {
	[NonSerialized] internal GameObject m_gameObject;
	public GameObject gameObject => m_gameObject;
	public Transform transform => m_gameObject.transform;
	public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }
	public T GetComponent<T>() => m_gameObject.GetComponent<T>();
}

public class Transform : Component, IEnumerable {
	[NonSerialized] internal Transform m_parent;
	[NonSerialized] internal List<Transform> m_children = new List<Transform>();
	public Transform parent { get => m_parent; set => SetParent(value, true); }
	public int childCount => m_children.Count;
	public Transform GetChild(int index) => m_children[index];
	public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
	public Vector3 localPosition { get; set; }
	public Quaternion localRotation { get; set; } = Quaternion.identity;
	public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
	public Vector3 position {
		get => m_parent == null ? localPosition : m_parent.TransformPoint(localPosition);
		set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
	}
	public Quaternion rotation {
		get => m_parent == null ? localRotation : m_parent.rotation * localRotation;
		set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
	}
	public Vector3 lossyScale => m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale);
	public Vector3 TransformPoint(Vector3 p) {
		p = localPosition + localRotation * Vector3.Scale(localScale, p);
		return m_parent == null ? p : m_parent.TransformPoint(p);
	}
	public Vector3 InverseTransformPoint(Vector3 p) {
		if(m_parent != null) p = m_parent.InverseTransformPoint(p);
		return Div(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
	}
	static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
	public void SetParent(Transform p, bool worldPositionStays) {
		Vector3 pos = position, scale = lossyScale;
		var rot = rotation;
		if(m_parent != null) m_parent.m_children.Remove(this); else Headless.s_roots.Remove(m_gameObject);
		m_parent = p;
		if(p != null) p.m_children.Add(this); else if(!m_gameObject.m_template) Headless.s_roots.Add(m_gameObject);
		if(worldPositionStays) {
			position = pos;
			rotation = rot;
			localScale = p == null ? scale : Div(scale, p.lossyScale);
		}
		Headless.Sync(m_gameObject);
	}
	List<Transform> siblings => m_parent != null ? m_parent.m_children : null;
	public void SetAsLastSibling() {
		// A root object has no siblings list, so nothing moves, unlike Unity, which reorders root
		// objects within the scene.
		siblings?.Remove(this);
		siblings?.Add(this);
	}
	public Transform Find(string path) {
		var t = this;
		foreach(var part in path.Split('/')) if((t = t.m_children.Find(c => c.name == part)) == null) break;
		return t;
	}
}

// Anchors and pivots are not modelled: anchoredPosition is the local x, y.
public class RectTransform : Transform {
	public Vector2 anchoredPosition {
		get => localPosition;
		set => localPosition = new Vector3(value.x, value.y, localPosition.z);
	}
	public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
}

public class Behaviour : Component {
	bool m_enabled = true;
	[NonSerialized] internal bool m_awoken, m_onEnabled, m_started;
	public bool enabled {
		get => m_enabled;
		set { if(m_enabled != value) { m_enabled = value; Headless.Sync(m_gameObject); } }
	}
}

public class MonoBehaviour : Behaviour {
	public Coroutine StartCoroutine(IEnumerator routine) {
		if(!gameObject.activeInHierarchy) {
			Debug.LogError("Coroutine not started: " + name + " is inactive");
			return null;
		}
		var c = new Coroutine(this, routine);
		Headless.s_coroutines.Add(c);
		c.Step();
		return c;
	}
}

public class ScriptableObject : Object { }
public sealed class Sprite : Object { }

public class TextAsset : Object {
	public TextAsset(string text) { this.text = text; }
	public string text { get; }
}

public sealed class CanvasGroup : Behaviour {
	public float alpha { get; set; } = 1;
}

public sealed class Camera : Behaviour {
	/// <summary>
	/// Any enabled camera is returned, unlike Unity, which looks for an enabled camera tagged
	/// MainCamera.
	/// </summary>
	public static Camera main => Headless.All<Camera>().Find(c => c.enabled);
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

[AttributeUsage(AttributeTargets.Field)]
public class HeaderAttribute : Attribute {
	/// <summary>
	/// The header text is ignored, unlike Unity, which stores it for the inspector.
	/// </summary>
	public HeaderAttribute(string header) { }
}

public class YieldInstruction { }

public sealed class WaitForSeconds : YieldInstruction {
	internal readonly float m_seconds;
	public WaitForSeconds(float seconds) { m_seconds = seconds; }
}

public class AsyncOperation : YieldInstruction {
	public bool isDone { get; internal set; }
}

public class ResourceRequest : AsyncOperation {
	public Object asset { get; internal set; }
}

// A running coroutine: a stack of nested enumerators and what the top one waits for.
public sealed class Coroutine : YieldInstruction {
	internal readonly MonoBehaviour m_owner;
	readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
	internal readonly int m_frame = Time.frameCount;
	internal bool m_done;
	object m_wait;
	float m_until;
	internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
		m_owner = owner;
		m_stack.Push(routine);
	}
	bool Waiting => m_wait is WaitForSeconds ? Time.time < m_until : m_wait is AsyncOperation op && !op.isDone;
	internal void Step() {
		while(!m_done && m_stack.Count > 0 && !Waiting) {
			m_wait = null;
			var e = m_stack.Peek();
			try {
				if(!e.MoveNext()) {
					m_stack.Pop();
					continue;
				}
			} catch(Exception ex) {
				Debug.LogException(ex);
				m_done = true;
				return;
			}
			var y = e.Current;
			if(y is IEnumerator n) m_stack.Push(n);
			else if(y is YieldInstruction) m_wait = y;
			else return;
			if(y is WaitForSeconds w) {
				m_until = Time.time + w.m_seconds;
				return;
			}
		}
		if(m_stack.Count == 0) m_done = true;
	}
}
