/*
 * Keeps key-value pairs in memory as JSON tokens loaded from one file, and exposes single keys as
 * atoms. Get converts the stored token to the requested type, and Set replaces the token and
 * rewrites the whole file. AtomStorage wires an atom's pull to Get and its set hook to Set, so the
 * atom reads the store and every assignment is saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DraneTro.Async;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace DraneTro.Storage {

	public interface IStorage {
		T Get<T>(string key, T defaultValue);
		void Set<T>(string key, T value);
		void DeleteAll();
		void Save();
	}

	/// <summary>
	/// Key-value storage in a JSON file under the persistent data path; Set writes the file at once.
	/// </summary>
	public class JsonStorage : IStorage {
		private readonly string m_path;
		private readonly Dictionary<string, JToken> m_values;

		public JsonStorage(string fileName) {
			m_path = Path.Combine(Application.persistentDataPath, fileName);
			// With date parsing off, date-like text stays a string token until Get converts it to
			// the requested type.
			m_values = File.Exists(m_path)
				? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(m_path), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })
				: new Dictionary<string, JToken>();
		}

		public T Get<T>(string key, T defaultValue) {
			return m_values.TryGetValue(key, out var token) ? token.ToObject<T>() : defaultValue;
		}

		public void Set<T>(string key, T value) {
			// A null is stored as an explicit JSON null, so Get then finds the key and converts
			// that token instead of returning the default.
			m_values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
			Save();
		}

		/// <summary>
		/// Clears memory only; the file keeps its old content until the next Save or Set.
		/// </summary>
		public void DeleteAll() {
			m_values.Clear();
		}

		public void Save() {
			File.WriteAllText(m_path, JsonConvert.SerializeObject(m_values, Formatting.Indented));
		}
	}

	/// <summary>
	/// Atoms backed by a storage key: the default when nothing is stored, and setting value
	/// stores it.
	/// </summary>
	public static class AtomStorage {
		public static Atom<bool> BoolValue(IStorage storage, string key, bool defaultValue) {
			return Value(storage, key, defaultValue);
		}

		public static Atom<DateTime> DateTimeValue(IStorage storage, string key, DateTime defaultValue) {
			return Value(storage, key, defaultValue);
		}

		public static Atom<int> IntValue(IStorage storage, string key, int defaultValue) {
			return Value(storage, key, defaultValue);
		}

		public static Atom<string> StringValue(IStorage storage, string key, string defaultValue) {
			return Value(storage, key, defaultValue);
		}

		public static Atom<string[]> StringArrayValue(IStorage storage, string key, string[] defaultValue) {
			return Value(storage, key, defaultValue);
		}

		private static Atom<T> Value<T>(IStorage storage, string key, T defaultValue) {
			// The pull ignores the next value and reads the store, which m_onSet has already
			// updated when the setter's Update recomputes.
			var atom = Atom.New(_ => storage.Get(key, defaultValue), false);
			atom.m_onSet = value => storage.Set(key, value);
			return atom;
		}
	}
}
