using UnityEngine;
using DORTENOR.Helpers;


public class HelperMethods {

	/// <summary>
	/// Builds prefix + dataPath + "!/assets/" + filename. The "!/" separator is the jar URL form that
	/// names an entry inside an archive: on Android dataPath is the installed package.
	/// </summary>
	public static string GetPath( string filename )
	{
		string result = string.Format("{0}{1}{2}{3}", GameManager.Instance.appSettings.pathFilePrefix, Application.dataPath, "!/assets/", filename);
		Debug.Log("result" + result);
		return result;
	}
}
