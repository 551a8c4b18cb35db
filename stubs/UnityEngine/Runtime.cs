// Stand-in for the Unity engine: time, input, screen, application, logging, resources and JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine;
public static class Time {
	public static float deltaTime { get; private set; }
	public static float unscaledDeltaTime { get; private set; }
	public static float time { get; private set; }
	public static float unscaledTime { get; private set; }
	public static int frameCount { get; private set; }
	internal static void Advance(float dt) {
		unscaledTime += unscaledDeltaTime = dt;
		time += deltaTime = dt;
		frameCount++;
	}
	internal static void Reset() {
		deltaTime = unscaledDeltaTime = time = unscaledTime = frameCount = 0;
	}
}

public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
public enum KeyCode { Escape = 27 }

public struct Touch {
	public int fingerId { get; set; }
	public TouchPhase phase { get; set; }
}

// Touch 0 mirrors the mouse: it exists from the press frame through the release frame.
public static class Input {
	internal static Vector2 s_position;
	internal static bool s_held;
	static bool s_down, s_up, s_escape, s_moved;
	internal static void SetFrame(bool down, bool up, Vector2 pos, bool escape) {
		s_held = (s_held && !s_up) || down;
		s_moved = pos != s_position;
		s_position = pos;
		s_down = down;
		s_up = up;
		s_escape = escape;
	}
	public static Vector3 mousePosition => s_position;
	/// <summary>
	/// Only the left button (0) is reported, unlike Unity, which tracks every mouse button.
	/// </summary>
	public static bool GetMouseButtonDown(int button) => button == 0 && s_down;
	public static bool GetMouseButtonUp(int button) => button == 0 && s_up;
	/// <summary>
	/// Only Escape is reported, and every other key gives false, unlike Unity, which reports any
	/// key.
	/// </summary>
	public static bool GetKeyDown(KeyCode key) => key == KeyCode.Escape && s_escape;
	public static int touchCount => s_held ? 1 : 0;
	public static Touch GetTouch(int index) {
		if(index >= touchCount) throw new ArgumentException("Index out of bounds.");
		var phase = s_down ? TouchPhase.Began : s_up ? TouchPhase.Ended : s_moved ? TouchPhase.Moved : TouchPhase.Stationary;
		return new Touch { phase = phase };
	}
}

public static class Screen {
	/// <summary>
	/// A fixed height, unlike Unity, which reports the real screen height.
	/// </summary>
	public static int height => 1920;
}

public static class Application {
	/// <summary>
	/// A fixed string, unlike Unity, which returns the project's version.
	/// </summary>
	public static string version => "1.0";
	// GAME_DATA_DIR, else ~/.knife-flip-data; created on first use.
	public static string persistentDataPath {
		get {
			var dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
			if(string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".knife-flip-data");
			Directory.CreateDirectory(dir);
			return dir;
		}
	}
	public static void Quit() {
		Debug.Log("Application.Quit");
		Headless.quitRequested = true;
	}
}

public static class Debug {
	static void Print(string kind, object message) => Console.WriteLine("[" + kind + "] " + message);
	public static void Log(object message) => Print("log", message);
	public static void LogWarning(object message) => Print("warning", message);
	public static void LogError(object message) => Print("error", message);
	public static void LogErrorFormat(string format, params object[] args) => Print("error", string.Format(format, args));
	public static void LogException(Exception exception) => Print("exception", exception);
}

public static class RectTransformUtility {
	// An overlay canvas: screen pixels are world units.
	public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
		localPoint = rect.InverseTransformPoint(screenPoint);
		return true;
	}
}

// Unity's rule over Newtonsoft: public and [SerializeField] fields by name, no properties.
internal static class JsonUtility {
	static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings {
		ContractResolver = new Prefabs.FieldResolver(), ObjectCreationHandling = ObjectCreationHandling.Replace
	};
	/// <summary>
	/// Unlike Unity's JsonUtility.FromJson, which refuses ScriptableObject types, this creates
	/// them, and Resources relies on that for .asset.json files.
	/// </summary>
	public static object FromJson(string json, Type type) => JsonConvert.DeserializeObject(json, type, s_settings);
}

// Files under <output>/Resources: .prefab (see Prefabs.cs), .json/.txt (TextAsset), .asset.json (ScriptableObject),
// .png (a blank Sprite named by the path). Each load of a path gives the same object.
public static class Resources {
	internal static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
	public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
	public static Object Load(string path, Type type) {
		var key = type.FullName + ":" + path;
		if(!s_cache.TryGetValue(key, out var o)) s_cache[key] = o = Read(Path.Combine(AppContext.BaseDirectory, "Resources", path), path, type);
		return o;
	}
	static Object Read(string file, string path, Type type) {
		if(type.IsAssignableFrom(typeof(GameObject)) && File.Exists(file + ".prefab")) return Prefabs.Build(file + ".prefab", path);
		var text = new[] { ".json", ".txt" }.Select(e => file + e).FirstOrDefault(File.Exists);
		if(type.IsAssignableFrom(typeof(TextAsset)) && text != null) return new TextAsset(File.ReadAllText(text)) { name = Path.GetFileName(path) };
		if(type.IsAssignableFrom(typeof(Sprite)) && File.Exists(file + ".png")) return new Sprite { name = path };
		if(!typeof(ScriptableObject).IsAssignableFrom(type) || !File.Exists(file + ".asset.json")) return null;
		var so = (Object)JsonUtility.FromJson(File.ReadAllText(file + ".asset.json"), type);
		so.name = Path.GetFileName(path);
		return so;
	}
	// Done on the next frame.
	public static ResourceRequest LoadAsync(string path) {
		var r = new ResourceRequest { asset = Load(path, typeof(Object)) };
		Headless.s_requests.Add(r);
		return r;
	}
}
