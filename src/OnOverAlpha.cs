/*
 * Tints a mesh's material on hover. Awake sets "_TintColor" to _fromColor, hovering tweens it to
 * _toColor, and leaving tweens it back, each over _duration with _ease; clicks do nothing.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using VRStandardAssets.Examples;
using VRStandardAssets.Utils;

public class OnOverAlpha : BaseVRInteractiveElement {
	[SerializeField] private Color _fromColor;
	[SerializeField] private Color _toColor;
	[SerializeField] private Ease _ease;
	[SerializeField] private float _duration;

	private MeshRenderer _mr;

	protected override void Awake() {
		base.Awake();
		_mr = GetComponent<MeshRenderer>();
		// A zero-duration tween applies the starting tint straight away.
		_mr.material.DOColor(_fromColor, "_TintColor", 0f);
	}

	protected override void OutHandler() {
		_mr.material.DOColor(_fromColor, "_TintColor", _duration).SetEase(_ease);
	}

	protected override void OverHandler() {
		_mr.material.DOColor(_toColor, "_TintColor", _duration).SetEase(_ease);
	}

	protected override void ClickHandler() {
	}
}
