/*
 * A UnityEvent carrying an int, made serializable so the inspector can show it.
 */
using System;
using UnityEngine.Events;

namespace DraneTro.UIManager {

	[Serializable]
	public class UnityIntEvent : UnityEvent<int> {
	}
}
