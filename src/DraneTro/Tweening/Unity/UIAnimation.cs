using UnityEngine;

namespace DraneTro.Tweening.Unity {

	/// <summary>
	/// A UI animation clip player; headless it only plays for its duration and then ends.
	/// </summary>
	public class UIAnimation : MonoBehaviour {
		public float duration = 0.3f;
		private float m_left;

		public void Play() {
			m_left = duration;
		}

		public void Stop() {
			m_left = 0f;
		}

		private void Update() {
			if(m_left > 0f) {
				m_left -= Time.deltaTime;
			}
		}
	}
}
