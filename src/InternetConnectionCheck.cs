/*
 * On a startup screen, checks reachability every frame. It shows the no-internet or mobile-data
 * warning, or loads scene index 1 for any other state, such as a local network. The GVR back
 * button quits the app.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class InternetConnectionCheck : MonoBehaviour
{

	[SerializeField] private Text _errText;

	void Update()
	{
		if ( Application.internetReachability == NetworkReachability.NotReachable )
		{
			_errText.text = AppSettings.k_Err_NoInternet;
		}
		else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork )
		{
			_errText.text = AppSettings.k_Err_CellInternetConnection;
		}
		else
		{
			// On a carrier connection the warning stays up and this scene is never left.
			SceneManager.LoadScene(1);		// Skip error screen and load main scene.
		}

	}

	void LateUpdate()
	{
		if( GvrViewer.Instance == null )
			return;

		GvrViewer.Instance.UpdateState();
		
		if( GvrViewer.Instance.BackButtonPressed )
            Application.Quit();
	}
}
