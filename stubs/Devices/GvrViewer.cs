// Stand-in for the Google VR SDK's viewer (a device): the VR mode switch and the headset's back button, which the
// host presses. It survives scene loads, as the SDK's does.
using UnityEngine;

public class GvrViewer : MonoBehaviour
{
	public static GvrViewer Instance { get; private set; }
	public bool VRModeEnabled { get; set; } = true;
	public bool BackButtonPressed { get; private set; }
	bool _backPending;
	int _updatedFrame = -1;

	void Awake()
	{
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>Host side: the back button is pressed; it reads as pressed for the next frame.</summary>
	public void PressBack() { _backPending = true; }

	public void UpdateState()
	{
		if (_updatedFrame == Time.frameCount) return;
		_updatedFrame = Time.frameCount;
		BackButtonPressed = _backPending;
		_backPending = false;
	}
}
