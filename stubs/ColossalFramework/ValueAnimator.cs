// Stand-in for the framework's value animator: named animations stepped by engine frame time, each feeding a setter until done.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ColossalFramework
{
	public static class ValueAnimator
	{
		private class Animation
		{
			public Action<float> setter;

			public AnimatedFloat value;

			public Action onComplete;
		}

		private static readonly Dictionary<string, Animation> sAnimations = new Dictionary<string, Animation>();

		private static ValueAnimatorPump sPump;

		private static long sAnonymousCount;

		// Starts (or restarts) the animation named id; the setter gets the start value at once.
		public static void Animate(string id, Action<float> setter, AnimatedFloat value)
		{
			Animate(id, setter, value, null);
		}

		public static void Animate(string id, Action<float> setter, AnimatedFloat value, Action onComplete)
		{
			sAnimations[id] = new Animation { setter = setter, value = value, onComplete = onComplete };
			if (sPump == null)
			{
				GameObject go = new GameObject("ValueAnimator");
				UnityEngine.Object.DontDestroyOnLoad(go);
				sPump = go.AddComponent<ValueAnimatorPump>();
			}
			setter(value.value);
		}

		public static void Animate(Action<float> setter, AnimatedFloat value, Action onComplete)
		{
			Animate("\u0001anonymous" + (++sAnonymousCount), setter, value, onComplete);
		}

		// Stops the animation where it is; its completion action does not run.
		public static void Cancel(string id)
		{
			sAnimations.Remove(id);
		}

		public static bool IsAnimating(string id)
		{
			return sAnimations.ContainsKey(id);
		}

		internal static void Step(float seconds)
		{
			if (sAnimations.Count == 0)
			{
				return;
			}
			foreach (KeyValuePair<string, Animation> pair in new List<KeyValuePair<string, Animation>>(sAnimations))
			{
				// A setter may have cancelled or replaced this one.
				if (!sAnimations.TryGetValue(pair.Key, out Animation current) || current != pair.Value)
				{
					continue;
				}
				current.value.Advance(seconds);
				current.setter(current.value.value);
				if (current.value.finished)
				{
					if (sAnimations.TryGetValue(pair.Key, out Animation still) && still == current)
					{
						sAnimations.Remove(pair.Key);
					}
					current.onComplete?.Invoke();
				}
			}
		}
	}

	internal class ValueAnimatorPump : MonoBehaviour
	{
		private void Update()
		{
			ValueAnimator.Step(Time.deltaTime);
		}
	}
}
