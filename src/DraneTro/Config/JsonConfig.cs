/*
 * Parses the game data once, at construction, and serves it through IConfig as two top-level
 * strings, named raw sections, and scriptable objects loaded by path.
 */
using Newtonsoft.Json.Linq;
using OEPFramework;
using UnityEngine;

namespace DraneTro.Config {

	public interface IConfig {
		string build { get; }
		string version { get; }
		T GetScriptableObject<T>(string key) where T : Object;
		RawNode GetNode(string section);
	}

	/// <summary>
	/// Game data from the Resources text asset "config"; the "scriptableObjects" section maps keys to
	/// resource paths.
	/// </summary>
	public class JsonConfig : IConfig {
		private readonly RawNode m_root;

		public JsonConfig() {
			m_root = new RawNode(JToken.Parse(Resources.Load<TextAsset>("config").text));
		}

		public string build {
			get { return m_root.GetString("build", null); }
		}

		public string version {
			get { return m_root.GetString("version", null); }
		}

		public T GetScriptableObject<T>(string key) where T : Object {
			// The key is looked up in the scriptableObjects section, and the string found is used
			// as the Resources path; Resources.Load gives null when no asset of type T is there.
			return Resources.Load<T>(m_root.GetNode("scriptableObjects").GetString(key, null));
		}

		public RawNode GetNode(string section) {
			return m_root.GetNode(section);
		}
	}
}
