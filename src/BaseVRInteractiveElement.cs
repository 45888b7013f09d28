/*
 * Gives a gaze-driven VR element a shared click pipeline. On enable it hooks the
 * VRInteractiveItem's over, out, click, up and down events to overridable handlers, and it unhooks
 * them on disable. A click goes through _OnClick, which drops it while isClickable is false.
 * Otherwise it starts a timed lockout, calls the subclass ClickHandler and then raises the public
 * OnClick delegate. It also listens to the GameManager camera fade, so that unless
 * customColliderEnabling is set, the collider and clickability follow whether the fade has
 * completed.
 */
using System.Collections;
using UnityEngine;
using VRStandardAssets.Utils;

[RequireComponent(typeof (VRInteractiveItem))]
public abstract class BaseVRInteractiveElement : MonoBehaviour
{
     
	protected VRInteractiveItem _interactiveItem;
 
    public delegate void OnClickDelegate();

    public OnClickDelegate OnClick;

	protected bool isClickable = true;
    /// <summary>
    /// When true, fade completion leaves the collider and isClickable untouched, so their state is
    /// managed elsewhere.
    /// </summary>
    public bool customColliderEnabling;
	protected Collider _col;

	[Header("Quick fingers Guardian")]
	/// <summary>
	/// Quick Fingers Guardian - after onclick EVENT, ignore further clicks for X seconds to prevent occuring onclick event multiple times due to wrong usage by end user :)
	/// </summary>
	[SerializeField] protected float quickFingerReEnableDelay = 0.5f;

	protected virtual void Awake()
	{
		_interactiveItem = GetComponent<VRInteractiveItem>();
		_col = GetComponent<Collider>();
		Check.Null(name,_interactiveItem);
		Check.Null(name,_col);
	}

	protected virtual void Start()
	{
		if (GameManager.Instance != null)
		{
			GameManager.Instance.camFade.OnFadeComplete -= FaderHandler;
			// Removing before adding keeps a single subscription, because on the first enable
			// OnEnable has already subscribed before Start runs.
			GameManager.Instance.camFade.OnFadeComplete += FaderHandler;
		}
	}

	protected virtual void OnEnable()
	{
		// OnDisable unsubscribes from fades and deactivation stops the quick-fingers coroutine, so a
		// re-enabled element subscribes again and takes clicks.
		if (GameManager.Instance != null)
		{
			GameManager.Instance.camFade.OnFadeComplete -= FaderHandler;
			GameManager.Instance.camFade.OnFadeComplete += FaderHandler;
		}
		isClickable = true;
		_interactiveItem.OnOver += OverHandler;
		_interactiveItem.OnOut += OutHandler;
		_interactiveItem.OnClick += _OnClick;
		_interactiveItem.OnUp += UpHandler;
		_interactiveItem.OnDown += DownHandler;
	}

	protected virtual void OnDisable()
	{
		if (GameManager.Instance != null)
		{
			GameManager.Instance.camFade.OnFadeComplete -= FaderHandler;
		}

		_interactiveItem.OnOver -= OverHandler;
		_interactiveItem.OnOut -= OutHandler;
		_interactiveItem.OnClick -= _OnClick;
		_interactiveItem.OnUp -= UpHandler;
		_interactiveItem.OnDown -= DownHandler;
	}

	private void _OnClick()
	{
		if (isClickable)
		{
			// The lockout starts before the handlers run, so a second click within
			// quickFingerReEnableDelay seconds (0.5 by default) is dropped.
			StartCoroutine(IE_QuickFingers());
			ClickHandler();
			if (OnClick != null) OnClick();
		}
	}

	protected abstract void OverHandler();

	protected abstract void OutHandler();

	protected abstract void ClickHandler();
 
	protected virtual void UpHandler(){}
	protected virtual void DownHandler(){}
	
	protected IEnumerator IE_QuickFingers()
	{
		isClickable = false;
		yield return new WaitForSeconds(quickFingerReEnableDelay);
		isClickable = true;
	}

	private void FaderHandler(bool complete)
	{
		if (!customColliderEnabling)
		{
			_col.enabled = complete;
			isClickable = complete;
		}
	}

    
}
