using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace DraneTro.Localization {

	/// <summary>
	/// Texts from Resources/localization/&lt;locale&gt;.json; {name} placeholders take the name/value
	/// pairs given, and a missing key gives the key. The chosen locale is kept in a file beside the
	/// saves.
	/// </summary>
	public static class Localization {
		private const string DEFAULT_LOCALE = "en";
		private static readonly Dictionary<string, Dictionary<string, string>> m_tables = new Dictionary<string, Dictionary<string, string>>();
		private static string m_dataPath;
		private static string m_locale;

		private static string localeFile {
			get { return Path.Combine(Application.persistentDataPath, "locale.txt"); }
		}

		public static string currentLocale {
			get {
				// Read again when the save folder changes (a new run with its own data).
				if(m_dataPath != Application.persistentDataPath) {
					m_dataPath = Application.persistentDataPath;
					m_locale = File.Exists(localeFile) ? File.ReadAllText(localeFile).Trim() : DEFAULT_LOCALE;
				}
				return m_locale;
			}
		}

		public static void SetLocale(string locale) {
			File.WriteAllText(localeFile, locale);
			m_dataPath = null;
		}

		public static string Localize(this string key, params object[] nameValuePairs) {
			var locale = currentLocale;
			if(!m_tables.TryGetValue(locale, out var table)) {
				var asset = Resources.Load<TextAsset>("localization/" + locale);
				table = asset != null ? JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.text) : new Dictionary<string, string>();
				m_tables[locale] = table;
			}
			if(key == null || !table.TryGetValue(key, out var text)) {
				text = key;
			}
			for(int i = 0; i + 1 < nameValuePairs.Length; i += 2) {
				text = text.Replace("{" + nameValuePairs[i] + "}", nameValuePairs[i + 1]?.ToString());
			}
			return text;
		}
	}
}
