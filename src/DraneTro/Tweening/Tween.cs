using System;
using DraneTro.Unity;
using UnityEngine;

namespace DraneTro.Tweening {

	/// <summary>
	/// A step of an animation; Step advances it and tells whether it has ended. Once started with
	/// StartTween it runs on engine frames until it ends or Cancel stops it.
	/// </summary>
	public class TweenBase {
		private readonly Func<float, bool> m_step;
		private bool m_ended;
		internal Action m_stop;

		public Action externComplete;
		public Action externCancel;

		internal TweenBase(Func<float, bool> step) {
			m_step = step;
		}

		internal bool Step(float deltaTime) {
			return m_ended || (m_ended = m_step(deltaTime));
		}

		/// <summary>
		/// Harmless on a tween that never started or has already ended.
		/// </summary>
		public void Cancel() {
			if(m_stop == null) {
				return;
			}
			m_stop();
			externCancel?.Invoke();
		}
	}

	public static class Tween {
		public static TweenBase idle() {
			return new TweenBase(_ => true);
		}

		public static TweenBase invoke(Action action) {
			return new TweenBase(_ => { action(); return true; });
		}

		public static TweenBase delay(float duration) {
			return Timed(duration, null, null);
		}

		public static TweenBase parallel(params TweenBase[] tweens) {
			return new TweenBase(deltaTime => {
				var ended = true;
				foreach(var tween in tweens) {
					ended &= tween.Step(deltaTime);
				}
				return ended;
			});
		}

		public static TweenBase sequence(params TweenBase[] tweens) {
			var index = 0;
			return new TweenBase(deltaTime => {
				while(index < tweens.Length && tweens[index].Step(deltaTime)) {
					index++;
					deltaTime = 0f;
				}
				return index == tweens.Length;
			});
		}

		public static TweenBase scaleTo(Transform transform, Vector3 to, float duration) {
			var from = Vector3.zero;
			return Timed(duration, () => from = transform.localScale, k => transform.localScale = Vector3.Lerp(from, to, k));
		}

		public static TweenBase rotateTo(RectTransform transform, Quaternion to, float duration, Space space) {
			var from = Quaternion.identity;
			return Timed(duration, () => from = space == Space.Self ? transform.localRotation : transform.rotation, k => {
				if(space == Space.Self) {
					transform.localRotation = Quaternion.Slerp(from, to, k);
				} else {
					transform.rotation = Quaternion.Slerp(from, to, k);
				}
			});
		}

		/// <summary>
		/// Interpolates a float or a Color and hands each value to update.
		/// </summary>
		public static TweenBase fromTo<V>(V from, V to, float duration, Action<V> update) {
			return Timed(duration, null, k => update((V)Lerp(from, to, k)));
		}

		private static object Lerp(object from, object to, float k) {
			if(from is float value) {
				return Mathf.Lerp(value, (float)to, k);
			}
			return Color.Lerp((Color)from, (Color)to, k);
		}

		private static TweenBase Timed(float duration, Action start, Action<float> apply) {
			var elapsed = -1f;
			return new TweenBase(deltaTime => {
				if(elapsed < 0f) {
					elapsed = 0f;
					start?.Invoke();
				}
				elapsed += deltaTime;
				apply?.Invoke(duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f);
				return elapsed >= duration;
			});
		}
	}

	public static class GameObjectExtensions {
		/// <summary>
		/// Runs the tween on engine frames (unscaled time); it is cancelled if the object is
		/// destroyed first.
		/// </summary>
		public static void StartTween(this GameObject gameObject, TweenBase tween) {
			Action tick = null;
			tick = () => {
				if(gameObject == null) {
					tween.Cancel();
				} else if(tween.Step(Time.unscaledDeltaTime)) {
					tween.m_stop();
					tween.externComplete?.Invoke();
				}
			};
			tween.m_stop = () => {
				Engine.update -= tick;
				tween.m_stop = null;
			};
			Engine.update += tick;
		}
	}
}
