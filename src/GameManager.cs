using UnityEngine;
using VRStandardAssets.Utils;

/// <summary>
/// Singleton that survives scene loads and holds the scene references other scripts reach through
/// Instance.
/// </summary>
public class GameManager : MonoBehaviour
{
	public static GameManager Instance;

	[Header("References")]
	public VRInput		       vrInput;
	public CyradexSceneManager   sceneManager;
	public MeshRenderer		   sphereMR;
	public MediaPlayerCtrl	   videoPlayerCtrl;
	public MediaPlayer		   mediaPlayer;
	public DB_Manager		   db_manager;
	public VRCameraFade        camFade;
	public ErrorManager 	   errorManager;
	public AppSettings		   appSettings;

	void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}
		else if( Instance != this )
		{
			// The rest of Awake still runs on a duplicate that is being destroyed.
			Destroy( gameObject );
		}

		DontDestroyOnLoad( gameObject );

		Check.Null(name, vrInput 		    );
		Check.Null(name, sceneManager 	    );
		Check.Null(name, sphereMR 		    );
		Check.Null(name, videoPlayerCtrl    );
		Check.Null(name, db_manager 	    );
		Check.Null(name, mediaPlayer 	    );
		Check.Null(name, camFade 		    );

	}

	void OnGUI ()
	{
		if (GvrViewer.Instance == null)
			return;

		Rect uiRect;
		int width, height;
		Texture icon =null;
		// Scales the icon by screen dpi, e.g. a 128 px icon on a 640 dpi screen draws at 128 / 480
		// * 640 = 170 px.
		float DpisFor480Icon = 480f; // This means the 480x280 icon is set to have the dpi it had when the screen was 480 dpi. This gives the icons a fixed physical size
		              
		if (GvrViewer.Instance.VRModeEnabled)
		{
				icon = _texVrOn;
				width = (int)(icon.width / DpisFor480Icon * Screen.dpi);
				height = (int)(icon.height / DpisFor480Icon * Screen.dpi);
				// With VR on, the icon is centred at the top. With VR off, it sits in the
				// top-right corner.
				uiRect = new Rect((Screen.width - width) / 2f, 0f, width, height);
		}
		else
		{
				icon = _texVrOff;
				width = (int)(icon.width / DpisFor480Icon * Screen.dpi);
				height = (int)(icon.height / DpisFor480Icon * Screen.dpi);
				uiRect = new Rect((Screen.width - width), 0f, width, height);
		}

		GUI.DrawTexture(uiRect, icon);
			
		if ((Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseUp) && Event.current.button == 0 && uiRect.Contains(Event.current.mousePosition))
		{
				// The flag flips on every press and release over the icon (drags are left out), so
				// the mode toggles on every second event, i.e. once per press/release pair.
				if(bMouseDown)
					GvrViewer.Instance.VRModeEnabled = !GvrViewer.Instance.VRModeEnabled;
				
				bMouseDown = !bMouseDown;
		}

	}
	
	void LateUpdate()
	{
		if( GvrViewer.Instance == null )
			return;

		// State must be refreshed before BackButtonPressed is read in the same frame.
		GvrViewer.Instance.UpdateState();
		
		if( GvrViewer.Instance.BackButtonPressed )
            Application.Quit();
	}

	[Header("VR Mode Switch")]
	[SerializeField] private Texture _texVrOn;
	[SerializeField] private Texture _texVrOff;
	private bool bMouseDown = false;
}
