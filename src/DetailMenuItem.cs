/*
 * Makes a menu button that reacts to gaze by tweening its scale and tint, and that can be faded
 * out and back in. Awake finds a SpriteRenderer or UI Image on the object or its children and
 * records its colour. Start records the scale and, with hideOnStart, hides the button at once.
 * Over and out tween toward the scaled-up size and _overColor, or back to the recorded values.
 * Both skip the tweens while the collider is disabled, which Hide causes, so hidden items ignore
 * gaze.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DetailMenuItem : BaseVRInteractiveElement
{
	[SerializeField] private Color _overColor;
	[SerializeField] private float _duration;
	[SerializeField] private float _overSizeMultiplier = 1.1f;
	

	protected SpriteRenderer _spriteRenderer;
	protected Image _image;
	public bool hideOnStart = true;
	public bool IsGazeOver { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		IsGazeOver = false;
		_spriteRenderer = GetComponent<SpriteRenderer>();
		if (_spriteRenderer == null)
		{
			_spriteRenderer = GetComponentInChildren<SpriteRenderer>();
		}

		_image = GetComponent<Image>();
		if (_image == null)
		{
			_image = GetComponentInChildren<Image>();
		}

		if (_spriteRenderer != null)
		{
			_startColor = _spriteRenderer.color;
		}

		if (_image != null)
		{
			// When both renderers exist, the Image colour overwrites the sprite's, so both tween
			// back to the Image's starting colour.
			_startColor = _image.color;
		}
	}

	private Color _startColor;
	private Vector3 _startScale;

	protected override void Start()
	{
		base.Start();
		// Scale is captured before Hide runs, so over tweens start from the resting size; for
		// example, a scale of 1 with a multiplier of 1.1 grows to 1.1.
		_startScale = transform.localScale;
		if (hideOnStart)
		{
			Hide(0, 0);
		}
	}

	protected override void OverHandler()
	{
		IsGazeOver = true;
		if (_col != null && !_col.enabled) return;
		transform.DOScale(_startScale*_overSizeMultiplier, 0.5f).SetEase(Ease.InOutElastic);
		if (_spriteRenderer != null)
		{
			ExtensionMethods.DOColor_AH(_spriteRenderer, _overColor, _duration, 0, Ease.OutExpo, null);
		}

		if (_image != null)
		{
			ExtensionMethods.DOColor_AH(_image, _overColor, _duration, 0, Ease.OutExpo, null);
		}
	}

	protected override void OutHandler()
	{
		IsGazeOver = false;
		if (_col != null && !_col.enabled) return;
		transform.DOScale(_startScale, 0.5f).SetEase(Ease.InOutElastic);
		if (_spriteRenderer != null)
		{
			ExtensionMethods.DOColor_AH(_spriteRenderer, _startColor, _duration, 0, Ease.OutExpo, null);
		}

		if (_image != null)
		{
			ExtensionMethods.DOColor_AH(_image, _startColor, _duration, 0, Ease.OutExpo, null);
		}
	}

	protected override void ClickHandler()
	{
		Debug.Log("Click");
	}

	public virtual void Show(float delay = 0, float duration = -1)
	{
		// A duration of -1 means use the serialized _duration; any other value, including 0, is
		// used as given.
		float d = Mathf.Approximately(duration, -1) ? _duration : duration;
		if (_spriteRenderer != null)
		{
			// The collider is re-enabled only through the delegate handed to the colour tween, not
			// directly here.
			ExtensionMethods.DOColor_AH(_spriteRenderer, _startColor, d, delay, Ease.OutExpo, delegate {  if(_col != null) _col.enabled = true; });	
		}
	
		if (_image != null)
		{
			ExtensionMethods.DOColor_AH(_image, _startColor, d, delay, Ease.OutExpo, delegate {  if(_col != null) _col.enabled = true; });	
		}

	}

	public void Hide(float delay = 0, float duration = -1)
	{
		// Disabling the collider first stops the gaze handlers from tweening the item while it
		// fades.
		if (_col != null) _col.enabled = false;
 
		float d = Mathf.Approximately(duration, -1) ? _duration : duration;
		if (_spriteRenderer != null)
		{
			ExtensionMethods.DOFade_AH(_spriteRenderer, 0, d, delay, Ease.OutExpo, null);	
		}
	
		if (_image != null)
		{
			ExtensionMethods.DOFade_AH(_image, 0, d, delay, Ease.OutExpo, null);	
		}
		
		
		if (_spriteRenderer != null)
		{
			ExtensionMethods.DOColor_AH(_spriteRenderer, new Color(_startColor.r,_startColor.g,_startColor.b,0), d, delay, Ease.OutExpo, null);	
		}
	
		if (_image != null)
		{
			ExtensionMethods.DOColor_AH(_image, new Color(_startColor.r,_startColor.g,_startColor.b,0), d, delay, Ease.OutExpo, null);	
		}
	}

	public void SetSprite(Sprite sprite)
	{
		if (_image != null && sprite != null)
		{
			_image.sprite = sprite;
		}
	}
}
