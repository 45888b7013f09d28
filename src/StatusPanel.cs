using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a message on its Text, then fades it out.
/// </summary>
[RequireComponent(typeof(Text))]
public class StatusPanel : MonoBehaviour
{
	[SerializeField] private float _showTime = 2f;
	[SerializeField] private float _fadeDuration = 1f;

	private Text _text;
	private Tween _fade;

	void Awake()
	{
		_text = GetComponent<Text>();
		_text.text = string.Empty;
	}

	public void Show(string message)
	{
		if (_fade != null)
			_fade.Kill();
		_text.text = message;
		_text.color = new Color(_text.color.r, _text.color.g, _text.color.b, 1f);
		_fade = _text.DOFade_AH(0f, _fadeDuration, _showTime, Ease.OutExpo);
	}
}
