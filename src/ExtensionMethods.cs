using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Colour and alpha tweens with a delay, an ease and an optional completion callback.
/// </summary>
public static class ExtensionMethods
{
	public static Tween DOColor_AH(this Graphic target, Color color, float duration, float delay, Ease ease, TweenCallback onComplete = null)
	{
		return Setup(target.DOColor(color, duration), delay, ease, onComplete);
	}

	public static Tween DOColor_AH(this SpriteRenderer target, Color color, float duration, float delay, Ease ease, TweenCallback onComplete = null)
	{
		return Setup(target.DOColor(color, duration), delay, ease, onComplete);
	}

	public static Tween DOFade_AH(this Graphic target, float alpha, float duration, float delay, Ease ease, TweenCallback onComplete = null)
	{
		return Setup(target.DOFade(alpha, duration), delay, ease, onComplete);
	}

	public static Tween DOFade_AH(this SpriteRenderer target, float alpha, float duration, float delay, Ease ease, TweenCallback onComplete = null)
	{
		return Setup(target.DOFade(alpha, duration), delay, ease, onComplete);
	}

	private static Tween Setup(Tween tween, float delay, Ease ease, TweenCallback onComplete)
	{
		tween.SetDelay(delay).SetEase(ease);
		if (onComplete != null)
			tween.OnComplete(onComplete);
		return tween;
	}
}
