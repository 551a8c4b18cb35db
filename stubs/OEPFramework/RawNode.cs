// Stand-in for the OEPFramework library's RawNode (a config data node), over Newtonsoft.Json.
using Newtonsoft.Json.Linq;

namespace OEPFramework {

	public class RawNode {
		private readonly JToken m_token;

		public RawNode(JToken token) {
			m_token = token;
		}

		private JToken Get(string key) {
			var value = (m_token as JObject)?[key];
			return value == null || value.Type == JTokenType.Null ? null : value;
		}

		public float GetFloat(string key, float defaultValue) {
			var value = Get(key);
			return value == null ? defaultValue : value.ToObject<float>();
		}

		public int GetInt(string key, int defaultValue) {
			var value = Get(key);
			return value == null ? defaultValue : value.ToObject<int>();
		}

		public string GetString(string key, string defaultValue) {
			var value = Get(key);
			return value == null ? defaultValue : value.ToObject<string>();
		}

		public RawNode GetNode(string key) {
			var value = Get(key);
			return value == null ? null : new RawNode(value);
		}

		public T ToObject<T>() {
			return m_token.ToObject<T>();
		}
	}
}
