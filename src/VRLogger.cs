using UnityEngine;

public static class VRLogger
{
	public static void Log(string message, bool important = false, bool progress = false)
	{
		Debug.Log(message);
	}
}
