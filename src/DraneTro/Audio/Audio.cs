using System;
using DraneTro.Storage;
using DraneTro.Unity;
using UnityEngine;

namespace DraneTro.Audio {

	/// <summary>
	/// Players by name; a group's mute state is kept in the local storage (Locator name "local").
	/// </summary>
	public static class Audio {
		private const string LOCAL_STORAGE = "local";

		public static event Action<string, bool> groupMutedChanged;

		public static AudioPlayer GetPlayer(string name) {
			return new AudioPlayer(name);
		}

		public static bool isGroupMuted(string group) {
			return Locator.Resolve<IStorage>(LOCAL_STORAGE).Get("audio_muted_" + group, false);
		}

		public static void SetGroupMuted(string group, bool muted) {
			Locator.Resolve<IStorage>(LOCAL_STORAGE).Set("audio_muted_" + group, muted);
			if(groupMutedChanged != null) {
				groupMutedChanged(group, muted);
			}
		}
	}

	/// <summary>
	/// No sound is played headless; each call prints a line.
	/// </summary>
	public class AudioPlayer {
		private readonly string m_name;

		public AudioPlayer(string name) {
			m_name = name;
		}

		public void Play() {
			Debug.Log("[Audio] play " + m_name);
		}

		public void Stop() {
			Debug.Log("[Audio] stop " + m_name);
		}
	}
}
