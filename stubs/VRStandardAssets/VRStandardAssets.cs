// Stand-in for Unity's VR Samples utilities (VRStandardAssets.Utils): the gaze item's events, the input's cancel
// event and the camera fade. The host's gaze ray and buttons call Over, Out, Click and Cancel.
using System;
using System.Collections;
using UnityEngine;

namespace VRStandardAssets.Utils
{
	public class VRInteractiveItem : MonoBehaviour
	{
		public event Action OnOver, OnOut, OnClick, OnUp, OnDown;
		public bool m_selectionTarget;
		public void Over() { OnOver?.Invoke(); }
		public void Out() { OnOut?.Invoke(); }
		public void Click() { OnClick?.Invoke(); }
		public void Up() { OnUp?.Invoke(); }
		public void Down() { OnDown?.Invoke(); }
	}

	public class VRInput : MonoBehaviour
	{
		public event Action OnCancel;
		public void Cancel() { OnCancel?.Invoke(); }
	}

	/// <summary>Fades an overlay in front of the camera: in to black, out to clear.</summary>
	public class VRCameraFade : MonoBehaviour
	{
		public event Action<bool> OnFadeComplete;
		public float Alpha { get; private set; }

		public IEnumerator IE_FadeIn(float delay, float duration) { return Fade(delay, duration, 1f); }
		public IEnumerator IE_FadeOut(float delay, float duration) { return Fade(delay, duration, 0f); }

		IEnumerator Fade(float delay, float duration, float to)
		{
			if (delay > 0) yield return new WaitForSeconds(delay);
			float from = Alpha;
			for (float t = 0; t < duration; t += Time.deltaTime)
			{
				Alpha = from + (to - from) * (t / duration);
				yield return null;
			}
			Alpha = to;
			OnFadeComplete?.Invoke(to == 0f);
		}
	}
}
