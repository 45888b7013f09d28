/*
 * Drives a VR menu icon through hidden, normal, hovered and selected looks, using DOTween to
 * animate its scale, icon color, panel color and sprite, and label alpha. Awake records the icon's
 * and panel's authored colors and hides everything. Show and Hide fade the icon in and out, and
 * the overridden base handlers OverHandler, OutHandler and ClickHandler react to interaction.
 * IsActive is the shared state: once Select sets it, hover and out are ignored and Show brings
 * back the selected look until UnSelect clears it. The collider is switched off while the icon is
 * hidden or selected, and back on through Show or UnSelect.
 */
using UnityEngine;
using UnityEngine.UI;
using VRStandardAssets.Utils;
using DG.Tweening;

public class MenuIco : BaseVRInteractiveElement {
	[Header("References")]
	[SerializeField] private Image _ico;
	[SerializeField] private Text _label;
	[SerializeField] private Sprite _icoSprite;
	[SerializeField] private Image _panel;

	[Header("Sprite references")]
	[SerializeField] private Sprite _normalState;
	[SerializeField] private Sprite _selectedState;
	[SerializeField] private Sprite _overState;

	[Space(20f)]
	[SerializeField] private Color _overPanelColor;
	[SerializeField] private Color _selectedPanelColor;
	/// <summary>
	/// Captured from the panel in Awake; this is the color that Show, OutHandler and UnSelect
	/// return the panel to.
	/// </summary>
	private Color _outPanelColor;

	[Header("Settings")]
	[SerializeField] private float _selectedScaleFactor = 1.5f;
	[SerializeField] private Ease _ease = Ease.OutSine;
	[SerializeField] private float _duration = 0.5f;

	[Space(20f)]
	[SerializeField] private Color _overIcoColor = new Color( 0f, 183f / 255f, 123f / 255f, 0.66f);
	[SerializeField] private Color _selectedIcoColor = new Color( 0f, 183f / 255f, 123f / 255f, 1f);
	/// <summary>
	/// Replaced by the icon's authored color in Awake whenever _ico is set, so white only remains
	/// when there is no icon.
	/// </summary>
	private Color _outIcoColor = new Color(1,1,1,1);

	public bool IsActive { get; private set; }

	/// <summary>
	/// Scale taken in Start; the hovered and selected states multiply it by _selectedScaleFactor,
	/// so with the defaults a scale of 1 becomes 1.5.
	/// </summary>
	private Vector3 _startScale;

	protected override void Awake() {
		base.Awake();
		// set sprite if needed
		if(_ico != null && _icoSprite != null) {
			_ico.sprite = _icoSprite;
		}
		// checks
		Check.Null(name, _panel);

		// store colors
		if(_ico != null) {
			// Colors are read before Hide fades alpha to 0, so the stored values are the visible
			// ones that later tweens restore.
			_outIcoColor = _ico.color;
		}
		// _panel is used here and in Hide without a null check, so a panel must be assigned.
		_outPanelColor = _panel.color;

		// set init visibility
		Hide( 0f, 0f );
	}

	protected override void Start() {
		base.Start();
		IsActive = false;
		_startScale = transform.localScale;
	}

	protected override void OverHandler() {
		// A selected icon keeps its selected look; hover only takes effect while IsActive is
		// false.
		if(IsActive == false) {
			if(_ico != null) {
				_ico.DOColor_AH(_overIcoColor, _duration, 0.0f, Ease.OutExpo, null);
			}
			if(_panel != null) {
				_panel.sprite = _overState;
				_panel.DOColor_AH(_overPanelColor, _duration, 0.0f, Ease.OutExpo, null);
			}
			transform.DOScale(_startScale * _selectedScaleFactor, _duration).SetEase(_ease);
		}
	}

	protected override void OutHandler() {
		if(IsActive == false) {
			if(_ico != null) {
				_ico.DOColor_AH(_outIcoColor, _duration, 0.0f, Ease.OutExpo, null);
			}
			if(_panel != null) {
				_panel.sprite = _normalState;
				_panel.DOColor_AH(_outPanelColor, _duration, 0.0f, Ease.OutExpo, null);
			}
			transform.DOScale(_startScale, _duration).SetEase(_ease);
		}
	}


	protected override void ClickHandler() {
		Select();
	}

	/// <summary>
	/// Show the specified delay and duration.
	/// </summary>
	/// <param name="delay">Delay.</param>
	/// <param name="duration">Duration.</param>
	public void Show(float delay, float duration = -1f) {
		// -1 means "use _duration". With the defaults, Show(0.3f) tweens over 0.5 s after a 0.3 s
		// delay, while Show(0.3f, 1f) tweens over 1 s.
		float realDuration = !Mathf.Approximately(duration, -1f) ? duration : _duration;
		bool isColider = true;
		Color icoToColor = _outIcoColor;
		Color panelToColor = _outPanelColor;
		Sprite panelToSprite = _normalState;
		// A selected icon reappears selected: scaled up, with selected colors and sprite, and with
		// its collider off so it takes no new hover or click.
		if(IsActive) {
			isColider = false;
			transform.DOScale(_startScale * _selectedScaleFactor, _duration).SetEase(_ease);
			icoToColor = _selectedIcoColor;
			panelToColor = _selectedPanelColor;
			panelToSprite = _selectedState;
		}

		if(_col != null) {
			_col.enabled = isColider;
		}

		if(_panel != null) {
			_panel.sprite = panelToSprite;
			_panel.DOColor_AH(panelToColor, realDuration, delay, _ease, null);
		}

		if(_ico != null) {
			// The icon tween runs 0.2 s longer than the rest, for example 0.7 s when the duration
			// is 0.5 s.
			_ico.DOColor_AH(icoToColor, realDuration + 0.2f, delay, _ease, null);
		}

		if(_label != null) {
			_label.DOFade_AH(1f, realDuration, delay, Ease.OutExpo, null);
		}
	}

	/// <summary>
	/// Hides icon using fade option
	/// </summary>
	/// <param name="delay">Delay.</param>
	public void Hide(float delay = 0f, float duration = -1f) {
		// Same -1 rule as Show; the Hide(0, 0) call in Awake makes the initial hide immediate.
		float realDuration = !Mathf.Approximately(duration, -1f) ? duration : _duration;

		if(_col != null) {
			// Disabled first, so a hidden icon cannot be hovered or clicked while it fades.
			// IsActive is left unchanged, so a later Show restores the selected look.
			_col.enabled = false;
		}

		_panel.DOFade_AH(0, realDuration, delay, Ease.OutExpo, null);
		if(_ico != null) {
			_ico.DOFade_AH(0, realDuration, delay, Ease.OutExpo, null);
		}

		if(_label != null) {
			_label.DOFade_AH(0, realDuration, delay, Ease.OutExpo, null);
		}
	}


	/// <summary>
	/// Animate pointer to selected state
	/// </summary>
	public void Select() {
		// Repeated calls do nothing, so the selection tweens are not restarted.
		if(IsActive) return;

		IsActive = true;

		// With the collider off, the selected icon gets no further hover or click until UnSelect.
		if(_col != null) {
			_col.enabled = false;
		}
		transform.DOScale( _startScale * _selectedScaleFactor, _duration).SetEase(_ease);
		if(_ico != null) {
			_ico.DOColor_AH(_selectedIcoColor, _duration, 0f, _ease, null);
		}

		if(_panel != null) {
			_panel.DOColor_AH(_selectedPanelColor, _duration, 0f, _ease, null);
			_panel.sprite = _selectedState;
		}

		if(_label != null) {
			_label.DOFade_AH(1f, _duration, 0f, Ease.OutExpo, null);
		}
	}

	/// <summary>
	/// Reset icon to normal state
	/// </summary>
	public void UnSelect() {
		// Only a selected icon is reset; the label's alpha is left as it is.
		if(!IsActive) return;

		IsActive = false;
		if(_col != null) {
			// Re-enabled so the icon can be hovered and selected again.
			_col.enabled = true;
		}

		transform.DOScale(_startScale, _duration).SetEase(_ease);
		if(_ico != null) {
			_ico.DOColor_AH(_outIcoColor, _duration, 0f, _ease, null);
		}
		if(_panel != null) {
			_panel.DOColor_AH(_outPanelColor, _duration, 0f, _ease, null);
			_panel.sprite = _normalState;
		}
	}
}
