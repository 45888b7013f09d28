using UnityEngine;
using DORTENOR.Helpers;


public class HelperMethods {

	/// <summary>
	/// Builds prefix + persistentDataPath + "!/assets/" + filename. The "!/" separator is the jar
	/// URL form that names an entry inside an archive.
	/// </summary>
	public static string GetPath( string filename )
	{
		string result = string.Format("{0}{1}{2}{3}", GameManager.Instance.appSettings.pathFilePrefix, Application.persistentDataPath, "!/assets/", filename);
		Debug.Log("result" + result);
		return result;
	}
}
