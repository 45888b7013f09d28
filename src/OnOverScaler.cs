/*
 * Slides the object by _offset from its resting local position on hover and back on out, using a
 * DOTween animation; clicks do nothing.
 */
using UnityEngine;
using VRStandardAssets.Utils;
using DG.Tweening;

[RequireComponent( typeof( VRInteractiveItem ) )]
public class OnOverScaler : BaseVRInteractiveElement {
	[SerializeField] private Ease _ease;
	[SerializeField] private float _duration = 1;
	[SerializeField] private Vector3 _offset;
	private Vector3 _startPos;

	private RectTransform rt;

	private void Start() {
		// The rest position is taken once in Start, so repeated hovers never add up offsets.
		_startPos = transform.localPosition;

	}

	protected override void OverHandler() {
		transform.DOLocalMove(_startPos + _offset, _duration).SetEase(_ease);
	}

	protected override void OutHandler() {
		transform.DOLocalMove(_startPos, _duration).SetEase(_ease);
	}

	protected override void ClickHandler() {
	}
}
