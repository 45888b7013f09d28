// Stand-in for DOTween (DG.Tweening): tweens that move a value from where it is when they start to their end
// value over their duration, after their delay, driven every frame by a hidden component as DOTween does.
// Every ease is linear here.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	/// <summary>
	/// Holds only five of DOTween's many ease values.
	/// </summary>
	public enum Ease { Unset, OutSine, InOutCirc, OutExpo, InOutElastic }
	public enum LoopType { Restart, Yoyo }
	public delegate void TweenCallback();

	public class Tween
	{
		internal UnityEngine.Object target;
		internal float delay, duration, elapsed;
		internal int loops = 1;
		internal LoopType loopType;
		internal bool started, complete, killed;
		internal Action begin;
		internal Action<float> apply;
		internal TweenCallback onComplete;

		public bool IsPlaying() { return !killed && !complete; }
		/// <summary>
		/// Takes no complete argument here; DOTween's Kill(bool complete = false) can jump the
		/// tween to its end first.
		/// </summary>
		public void Kill() { killed = true; }

		internal void Update(float dt)
		{
			if (!ReferenceEquals(target, null) && !target) { killed = true; return; }
			elapsed += dt;
			if (elapsed < delay) return;
			if (!started) { started = true; begin(); }
			float t = duration <= 0 ? 1 : (elapsed - delay) / duration;
			bool end = duration <= 0 || (loops >= 0 && t >= Math.Max(loops, 1));
			int cycle = (int)t;
			float p = end ? 1 : t - cycle;
			if (!end && loopType == LoopType.Yoyo && cycle % 2 == 1) p = 1 - p;
			apply(p);
			if (!end) return;
			complete = true;
			if (onComplete != null) onComplete();
		}
	}

	public class Tweener : Tween { }

	public static class TweenSettingsExtensions
	{
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
		/// <summary>
		/// Ignores the ease, so every tween runs linearly; DOTween shapes progress by the chosen
		/// ease and uses OutQuad when none is set.
		/// </summary>
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { return t; }
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
	}

	public static class DOTween
	{
		static readonly List<Tween> tweens = new List<Tween>();
		static DOTweenComponent driver;

		internal static Tweener To<T>(UnityEngine.Object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
		{
			if (driver == null)
			{
				var go = new GameObject("[DOTween]");
				UnityEngine.Object.DontDestroyOnLoad(go);
				driver = go.AddComponent<DOTweenComponent>();
				tweens.Clear();
			}
			T start = end;
			var tween = new Tweener { target = target, duration = duration };
			tween.begin = () => start = get();
			tween.apply = p => set(lerp(start, end, p));
			tweens.Add(tween);
			return tween;
		}

		internal static void Update(float dt)
		{
			foreach (Tween t in tweens.ToArray())
			{
				try { if (!t.killed && !t.complete) t.Update(dt); }
				catch (Exception e) { Debug.LogException(e); t.killed = true; }
			}
			tweens.RemoveAll(t => t.killed || t.complete);
		}
	}

	class DOTweenComponent : MonoBehaviour
	{
		void Update() { DOTween.Update(Time.deltaTime); }
	}

	public static class ShortcutExtensions
	{
		static Vector3 V(Vector3 a, Vector3 b, float p) { return Vector3.LerpUnclamped(a, b, p); }
		static Color C(Color a, Color b, float p) { return Color.LerpUnclamped(a, b, p); }
		static float F(float a, float b, float p) { return a + (b - a) * p; }
		static Color Alpha(Color c, float a) { return new Color(c.r, c.g, c.b, a); }

		public static Tweener DOMove(this Transform t, Vector3 to, float duration) { return DOTween.To(t, () => t.position, v => t.position = v, to, duration, V); }
		public static Tweener DOLocalMove(this Transform t, Vector3 to, float duration) { return DOTween.To(t, () => t.localPosition, v => t.localPosition = v, to, duration, V); }
		public static Tweener DOScale(this Transform t, Vector3 to, float duration) { return DOTween.To(t, () => t.localScale, v => t.localScale = v, to, duration, V); }
		public static Tweener DOLocalRotate(this Transform t, Vector3 to, float duration)
		{
			return DOTween.To(t, () => t.localRotation, q => t.localRotation = q, Quaternion.Euler(to), duration, Quaternion.Lerp);
		}

		public static Tweener DOFade(this Material m, float to, float duration) { return DOTween.To(m, () => m.color.a, a => m.color = Alpha(m.color, a), to, duration, F); }
		public static Tweener DOColor(this Material m, Color to, string property, float duration)
		{
			return DOTween.To(m, () => m.GetColor(property), c => m.SetColor(property, c), to, duration, C);
		}

		public static Tweener DOColor(this Graphic g, Color to, float duration) { return DOTween.To(g, () => g.color, c => g.color = c, to, duration, C); }
		public static Tweener DOFade(this Graphic g, float to, float duration) { return DOTween.To(g, () => g.color.a, a => g.color = Alpha(g.color, a), to, duration, F); }
		public static Tweener DOColor(this SpriteRenderer s, Color to, float duration) { return DOTween.To(s, () => s.color, c => s.color = c, to, duration, C); }
		public static Tweener DOFade(this SpriteRenderer s, float to, float duration) { return DOTween.To(s, () => s.color.a, a => s.color = Alpha(s.color, a), to, duration, F); }
	}
}
