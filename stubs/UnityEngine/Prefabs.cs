// Stand-in for the Unity engine: prefabs read from text files, and Instantiate's deep copy.
// A .prefab file: line 1 the root component's full type name; `fieldName count` sizes array fields of that name at
// any depth; `fieldName parentField` moves that field's object under the other's; a lone type name adds that component
// to the root. Null public or [SerializeField] GameObject/component fields get a new child named after the field (array
// elements `fieldName0`, `fieldName1`...) holding a component of the field's type, filled likewise; a field typed as an
// enclosing component gets that component.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Serialization;

namespace UnityEngine;

internal static class Prefabs {
	internal static GameObject Build(string file, string path) {
		var lines = File.ReadAllLines(file).Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Where(l => l.Length > 0).ToArray();
		var pairs = lines.Skip(1).Where(l => l.Length == 2).ToLookup(l => int.TryParse(l[1], out _));
		var counts = pairs[true].ToDictionary(l => l[0], l => int.Parse(l[1]));
		var go = Template(Path.GetFileName(path));
		foreach(var l in lines.Where((l, i) => i == 0 || l.Length == 1)) Fill(go.AddComponent(FindType(l[0])), counts, new List<Component>());
		Transform Get(string name) => Named(go.transform, name) ?? throw new ArgumentException(file + ": no child " + name);
		foreach(var l in pairs[false]) Get(l[0]).SetParent(Get(l[1]), false);
		return go;
	}

	static Transform Named(Transform t, string name) {
		foreach(Transform c in t) if((c.name == name ? c : Named(c, name)) is Transform r) return r;
		return null;
	}

	// Templates are kept out of the scene: no Awake, Update or Reset.
	static GameObject Template(string name) {
		var go = new GameObject(name) { m_template = true };
		Headless.s_roots.Remove(go);
		return go;
	}

	static Type FindType(string name) => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
		?? throw new TypeLoadException("Prefab type not found: " + name);

	static bool Wired(Type t) => t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);

	static void Fill(Component c, Dictionary<string, int> counts, List<Component> outer) {
		if(outer.Count > 6) return;
		outer.Add(c);
		foreach(var f in Fields(c.GetType(), false)) {
			var ft = f.FieldType;
			var v = f.GetValue(c);
			if(ft.IsArray && Wired(ft.GetElementType())) {
				if(!counts.TryGetValue(f.Name, out var n) && v != null) continue;
				var arr = Array.CreateInstance(ft.GetElementType(), n);
				for(int i = 0; i < n; i++) arr.SetValue(Make(c.transform, f.Name + i, ft.GetElementType(), counts, outer), i);
				f.SetValue(c, arr);
			} else if(Wired(ft)) {
				if(v as Object == null) f.SetValue(c, outer.Find(ft.IsInstanceOfType) ?? Make(c.transform, f.Name, ft, counts, outer));
			} else if(v == null && ft.IsClass && !ft.IsAbstract && !ft.IsArray && !ft.IsGenericType && ft.GetConstructor(Type.EmptyTypes) != null) {
				f.SetValue(c, Activator.CreateInstance(ft));
			}
		}
		outer.Remove(c);
	}

	static Object Make(Transform parent, string name, Type t, Dictionary<string, int> counts, List<Component> outer) {
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		if(t == typeof(GameObject)) return go;
		if(typeof(Transform).IsAssignableFrom(t)) return go.transform;
		// Unity cannot add a component of an abstract type; here the first concrete subtype in the
		// field type's assembly is used, and if there is none the field stays null.
		if(t.IsAbstract) t = t.Assembly.GetTypes().FirstOrDefault(x => t.IsAssignableFrom(x) && !x.IsAbstract);
		if(t == null) return null;
		var c = go.AddComponent(t);
		Fill(c, counts, outer);
		return c;
	}

	// Fields Unity serializes (public or [SerializeField]); with stateToo, all fields of stand-in types but [NonSerialized].
	internal static IEnumerable<FieldInfo> Fields(Type type, bool stateToo) {
		for(var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType) {
			bool all = stateToo && t.Assembly == typeof(Object).Assembly;
			foreach(var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				if(!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && Serialized(f.FieldType)
					&& (all || f.IsPublic || f.IsDefined(typeof(SerializeField), false))) yield return f;
			}
		}
	}

	static bool Serialized(Type t) {
		if(t.IsArray) return Serialized(t.GetElementType());
		if(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
		return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsClass && t.IsDefined(typeof(SerializableAttribute), false)
			&& !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
	}

	// Fresh components (constructors run) get the serialized fields, references into the copy remapped; then Awake/OnEnable.
	internal static Object Clone(Object original, Transform parent, bool worldSpace) {
		var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
		var src = original as GameObject ?? ((Component)original).gameObject;
		var copy = CopyTree(src, null, map);
		foreach(var p in map.ToArray()) if(p.Key is Component) Copy(p.Key, p.Value, map, 0);
		copy.name = src.name + "(Clone)";
		copy.m_template = false;
		if(parent == null) {
			Headless.s_roots.Add(copy);
			Headless.Sync(copy);
		} else {
			copy.transform.SetParent(parent, false);
			if(worldSpace) {
				copy.transform.position = src.transform.position;
				copy.transform.rotation = src.transform.rotation;
			}
		}
		return (Object)map[original];
	}

	static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map) {
		var go = Template(src.name);
		if(parent != null) {
			go.m_template = false;
			go.transform.m_parent = parent;
			parent.m_children.Add(go.transform);
		}
		go.m_active = src.m_active;
		map[src] = go;
		map[src.transform] = go.transform;
		foreach(var c in src.m_components) {
			if(c is Transform) continue;
			var n = (Component)Activator.CreateInstance(c.GetType(), true);
			n.m_gameObject = go;
			go.m_components.Add(n);
			map[c] = n;
		}
		foreach(var t in src.transform.m_children) CopyTree(t.gameObject, go.transform, map);
		return go;
	}

	static void Copy(object src, object dst, Dictionary<object, object> map, int depth) {
		foreach(var f in Fields(src.GetType(), true)) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth + 1));
	}

	static object CopyValue(object v, Dictionary<object, object> map, int depth) {
		if(v == null || v is string || v.GetType().IsValueType || depth > 10) return v;
		if(v is Object) return map.TryGetValue(v, out var m) ? m : v;
		var t = v.GetType();
		if(v is Array a) {
			var r = Array.CreateInstance(t.GetElementType(), a.Length);
			for(int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
			return r;
		}
		var n = Activator.CreateInstance(t, true);
		if(v is IList l) foreach(var e in l) ((IList)n).Add(CopyValue(e, map, depth + 1));
		else Copy(v, n, map, depth);
		return n;
	}

	internal sealed class FieldResolver : DefaultContractResolver {
		protected override List<MemberInfo> GetSerializableMembers(Type t) => Fields(t, false).Cast<MemberInfo>().ToList();
		protected override JsonProperty CreateProperty(MemberInfo member, Newtonsoft.Json.MemberSerialization ms) {
			var p = base.CreateProperty(member, ms);
			p.Readable = p.Writable = true;
			return p;
		}
	}
}
