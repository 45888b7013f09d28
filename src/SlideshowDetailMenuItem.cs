using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The slideshow button: its label counts down the seconds until the next slide.
/// </summary>
public class SlideshowDetailMenuItem : DetailMenuItem
{
	[SerializeField] private Text _label;
	[SerializeField] private float _labelFadeDuration = 0.5f;

	protected override void Awake()
	{
		base.Awake();
		Check.Null(name, _label);
	}

	public IEnumerator IE_UpdateSlideShowCountDown(float seconds)
	{
		float left = seconds;
		while (left > 0f)
		{
			_label.text = Mathf.CeilToInt(left).ToString();
			float step = Mathf.Min(1f, left);
			yield return new WaitForSeconds(step);
			left -= step;
		}
		_label.text = string.Empty;
	}

	public void ShowLabel(float delay)
	{
		_label.DOFade_AH(1f, _labelFadeDuration, delay, Ease.OutExpo);
	}

	public void HideLabel(float delay)
	{
		_label.DOFade_AH(0f, _labelFadeDuration, delay, Ease.OutExpo);
	}
}
