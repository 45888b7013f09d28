using UnityEngine;

public static class Check
{
	/// <summary>
	/// Logs an error naming the owner when a reference it needs is missing (Unity null).
	/// </summary>
	public static void Null(string owner, Object o)
	{
		if (o == null)
			Debug.LogError(owner + " -> Missing reference!");
	}
}
