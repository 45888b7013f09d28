/*
 * Shows photos and videos on the sphere material held by GameManager. A video is played through
 * MediaPlayerCtrl, either from a file in persistentDataPath named after the URL's last path
 * segment or straight from the URL. A photo is read through BestHTTP from that same local file or
 * from a remote download into _tex. IE_DisplayImage waits on WaitingForDownload for it, scales it
 * down to the device's maximum texture size and puts it on the shared material. Update polls the
 * video state only during full-screen video, forwards it and drives the buffering spinner;
 * OnMediaDisplayed fires once either kind of media is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using VRStandardAssets.Utils;

public class MediaPlayer : MonoBehaviour
{
	/// <summary>
	/// Raised at the end of both display coroutines, also when a failed photo leaves the default
	/// background showing.
	/// </summary>
	public static event System.Action OnMediaDisplayed;
	/// <summary>
	/// Raised every frame that Update gets past its guard, not only when the state changes.
	/// </summary>
	public static event System.Action<MediaPlayerCtrl.MEDIAPLAYER_STATE>
										    	OnMediaStatusChanged;

	[Header("References")]
	[SerializeField] private Texture _defaultTexture;
	[SerializeField] private GameObject _bufferSpinner;
	[SerializeField] private Text _loadingText;

	/// <summary>
	/// The single in-flight BestHTTP request. It is set to null on finish and on abort, and
	/// DownloadFromRemote won't replace it while it is Processing.
	/// </summary>
	private BestHTTP.HTTPRequest _request;
	/// <summary>
	/// Hand-off slot: the request callback fills it and IE_DisplayImage reads it and then clears
	/// it.
	/// </summary>
	private Texture2D _tex;
	/// <summary>
	/// A shared material, so a texture swap shows on every renderer that uses it.
	/// </summary>
	private Material _matRef;

	/// <summary>
	/// Static and only written while Update is tracking video, so outside full-screen video it
	/// keeps its last value.
	/// </summary>
	public static MediaPlayerCtrl.MEDIAPLAYER_STATE CurrentPlayerState {get; private set;}
	public bool WaitingForDownload {get; private set;}

	/// <summary>
	/// Last seek position seen and the whole second (real time since startup) in which it last
	/// changed.
	/// </summary>
	private int _lastProgress;
    private int _lastTime;

	// =============================================================================//
	private void Awake()
	{
		WaitingForDownload = false;
	}

	// =============================================================================//
	private void Start()
	{
		// Start needs GameManager.Instance and its sphereMR to be assigned already.
		_matRef = GameManager.Instance.sphereMR.sharedMaterial;
		GalleryInteractiveButton.OnVideoDetailRequested += VideoDetailRequestedHandler;
		
	}

	// =============================================================================//
	private void OnDestroy() 
	{
		StopVideoPlayback();

		// Only requests that haven't reached Finished are aborted; the check depends on the order
		// of BestHTTP's state enum.
		if (_request != null && _request.State < BestHTTP.HTTPRequestStates.Finished)
		{
			if ( _request.OnProgress == OnDownloadProgressHandlerPhoto )
				_request.OnProgress -= OnDownloadProgressHandlerPhoto;

			// Clearing the delegates keeps the abort from running callbacks on this destroyed
			// object.
			_request.OnProgress 		= null;
			_request.Callback 			= null;
			
			_request.Abort();
		}

		SetDefaultBackground();
		GalleryInteractiveButton.OnVideoDetailRequested -= VideoDetailRequestedHandler;
	}

	// =============================================================================//
	private void Update()
	{
		// Polling only happens in full screen while the current media is a video.
		if( GameManager.Instance.sceneManager.SceneState != E_SceneState.FullScreen ||
			GameManager.Instance.sceneManager.CurrentMediaData.mediaType != E_MediaType.Video )
			return;

		CurrentPlayerState = GameManager.Instance.videoPlayerCtrl.GetCurrentState();

		if( OnMediaStatusChanged != null )
			OnMediaStatusChanged(CurrentPlayerState);

		switch (CurrentPlayerState)
		{
			case MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING:
				// Worked case: the position changes at 12.9 s, so _lastTime is 12. At 13.0 s it is
				// unchanged and the second differs, so the spinner turns on; it turns off as soon
				// as the position moves again.
				int newProgress  = GameManager.Instance.videoPlayerCtrl.GetSeekPosition();
				int currentTime = (int)Time.realtimeSinceStartup;

				if ( _lastProgress == newProgress )
				{
					if ( _lastTime != currentTime )
						_bufferSpinner.SetActive(true);
				}
				else
				{
					_lastProgress = newProgress;
					_lastTime = currentTime;
					_bufferSpinner.SetActive(false);
				}
			break;
			case MediaPlayerCtrl.MEDIAPLAYER_STATE.END:
			case MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED:
			case MediaPlayerCtrl.MEDIAPLAYER_STATE.STOPPED:
			case MediaPlayerCtrl.MEDIAPLAYER_STATE.ERROR:
				_bufferSpinner.SetActive(false);
			break;

			// Any other state, such as loading or ready, counts as buffering.
			default:
				_bufferSpinner.SetActive(true);
			break;
		}
	}

	// =============================================================================//
	private void VideoDetailRequestedHandler(bool showDetail)
	{
		// Closing the detail view cancels a pending photo request; opening it does nothing here.
		if( !showDetail )
		{
			AbortRequest();
		}
	}

	// =============================================================================//
	public void SetDefaultBackground()
	{
		Texture oldTex = _matRef.mainTexture;
		
		_matRef.color = Color.white;
		_matRef.mainTexture = _defaultTexture;

		// A texture is destroyed only when it isn't the default and still exists, because
		// downloaded textures belong to this class.
		if (System.Object.ReferenceEquals(oldTex, _defaultTexture) == false
			&& oldTex)
		{
				DestroyImmediate (oldTex);
		}

		// Checked because this also runs from OnDestroy, when GameManager may already be gone.
		if (GameManager.Instance
			&& GameManager.Instance.sphereMR)
		{
				GameManager.Instance.sphereMR.material = _matRef;
		}
	}

	// =============================================================================//
	// Entry point for displaying video. Can be requested remotely or from device.
	public void DisplayVideo(string url)
	{
		StartCoroutine( IE_DisplayVideo(url) );
	}

	// =============================================================================//
	public IEnumerator IE_DisplayVideo(string url)
	{	
		// The value comes back from DB_Manager and is then parsed as a Uri, which throws on a
		// relative or malformed string and ends the coroutine.
		url = GameManager.Instance.db_manager.GetVideoUrl(url);		// Set url.

		VRLogger.Log("Url: " + url);

		if( GameManager.Instance.sceneManager.SceneState == E_SceneState.Back )		// If back scene we wait for GomePlayer.Instance to load video source.
			yield return new WaitForSeconds(1f);

		// The camera fades over 1.25 s first, so the swap to the default background and the new
		// source happens behind the fade.
		yield return StartCoroutine( GameManager.Instance.camFade.IE_FadeIn(0f, 1.25f) );
		SetDefaultBackground();

		Uri uri = new Uri(url);
		// LocalPath leaves out the query, so for example ".../v/city.mp4?x=1" gives "city.mp4" and
		// the path becomes persistentDataPath/city.mp4.
		string filename = Path.GetFileName(uri.LocalPath);

		string path = Path.Combine(Application.persistentDataPath, filename);
		MediaPlayerCtrl vpCtrl = GameManager.Instance.videoPlayerCtrl;

		// A local copy with the same file name is used in place of the stream.
		if ( File.Exists(path) )
		{		// Display movie from device.
			string vidPath = "file://" + path;
			vpCtrl.Load(vidPath);
			vpCtrl.Play();
			VRLogger.Log("File " + filename + " exists on device -> Displaying from device");
		}
		else
		{					// Download movie and display
			vpCtrl.Load(url);			// Create a connection.
			vpCtrl.Play();
			VRLogger.Log("File " + filename + " don't exists locally -> Downloading and displaying from remote.");
		}

		yield return StartCoroutine(GameManager.Instance.camFade.IE_FadeOut(0f, 0.2f));
        if (OnMediaDisplayed != null)
            OnMediaDisplayed();

    }

	// =============================================================================//
	public void StopVideoPlayback()
	{
		GameManager.Instance.videoPlayerCtrl.Stop();
		GameManager.Instance.videoPlayerCtrl.UnLoad();
	}

	// =============================================================================//
	public void AbortRequest()
	{
		if ( _request == null ) return;
		_request.Abort();
		_request = null;
	}

	
	// =============================================================================//
	public void HandleSlideshowPlayback()
	{
		// Toggles pause and play for a video; other states and photos are ignored.
		if( GameManager.Instance.sceneManager.CurrentMediaData.mediaType == E_MediaType.Video )
		{
			if ( CurrentPlayerState == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING )
				GameManager.Instance.videoPlayerCtrl.Pause();
			else if ( CurrentPlayerState == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED )
				GameManager.Instance.videoPlayerCtrl.Play();
		}
	}

	// =============================================================================//
	public void DisplayImage(string url)
	{
		StartCoroutine( IE_DisplayImage(url) );
	}

	// =============================================================================//
	public IEnumerator IE_DisplayImage(string url)
	{	
		if( GameManager.Instance.sceneManager.SceneState == E_SceneState.Back )		// If back scene we wait for GomePlayer.Instance to load video source.
			yield return new WaitForSeconds(1f);

		_bufferSpinner.SetActive(true);

		// Set before any request starts so that the wait loop below holds until a callback clears
		// it.
		WaitingForDownload = true;
		Uri uri = new Uri(url);
		string filename = Path.GetFileName(uri.LocalPath);
		string path = Path.Combine(Application.persistentDataPath, filename);

		if ( File.Exists(path) )
		{					// Display image from DB on device.
			Debug.Log ("File " + filename  + " exists on device -> Displaying from device");
			LoadFromDevice( filename );
		}
		else
		{					// Download image and display it
			Debug.Log ("File " + filename  + " don't exists locally -> Downloading and displaying from remote.");
			DownloadFromRemote( url );
		}

		// If DownloadFromRemote returned early because another request was still processing, this
		// loop ends when that request's callback clears the flag, and its texture is used.
		while( WaitingForDownload )			// Wait fot photo to download.
			yield return null;

		// Reduce texture sizes which are too high for the device to handle.
		int nMaxWidth = SystemInfo.maxTextureSize;
		int nMaxHeight = SystemInfo.maxTextureSize;
		if ( _tex != null )
			Debug.Log ("File " + filename + " " + _tex.width + "x" + _tex.height);

		if ( _tex != null )
		{
			// Worked case with a maximum of 4096: 8192x2048 is wider than tall, so the width
			// becomes 4096 and the height 2048/8192*4096 = 1024. A square 8192x8192 goes to the
			// else branch and becomes 4096x4096.
			if ( _tex.width > nMaxWidth || _tex.height > nMaxHeight )
			{
				Debug.Log ("File " + filename + " resizing texture.");
				
				int newWidth= nMaxWidth;
				int newHeight = nMaxHeight;

				if ( _tex.width > _tex.height )
				{
					newHeight = (int)( (float)_tex.height / _tex.width * nMaxWidth );
				}
				else
				{
					newWidth = (int)( (float)_tex.width / _tex.height * nMaxHeight );
				}

				TextureScale.Bilinear (_tex, newWidth, newHeight);
			}
		}
		
		// _tex is null when the read or download failed or gave no texture.
		if ( _tex == null ) // There was an error while downloading. Display default texture.
		{
				SetDefaultBackground();
		}
		else 				// Display downloaded texture on sphere.
		{
				Texture oldTex = _matRef.mainTexture;
				_matRef.mainTexture = _tex;

				// The replaced texture is destroyed unless it is the default one, so each
				// downloaded photo is freed when the next one arrives.
				if ( !System.Object.ReferenceEquals(oldTex, _defaultTexture) && oldTex != null )
					DestroyImmediate(oldTex);
		}

		// Cleared so the next call doesn't reuse this texture.
		_tex = null;		
		System.GC.Collect();

		_bufferSpinner.SetActive(false);
		if( OnMediaDisplayed != null )
			OnMediaDisplayed();
	}
		
	// =============================================================================//
	public IEnumerator IE_WaitTillVideoEnds()
	{
		// Finishes when the player reports END, ERROR or STOPPED while Update is tracking it, or when
		// full screen is left and Update stops tracking it.
		while (CurrentPlayerState != MediaPlayerCtrl.MEDIAPLAYER_STATE.END
			&& CurrentPlayerState != MediaPlayerCtrl.MEDIAPLAYER_STATE.ERROR
			&& CurrentPlayerState != MediaPlayerCtrl.MEDIAPLAYER_STATE.STOPPED
			&& GameManager.Instance.sceneManager.SceneState == E_SceneState.FullScreen)
		{
			yield return null;
		}
	}

	// =============================================================================//
	private void LoadFromDevice(string filename)
	{
		string path = Path.Combine(Application.persistentDataPath, filename);

		// The absolute path becomes a file URI, so the local file is read through BestHTTP like a
		// download. Any end of the request clears WaitingForDownload; only Finished sets _tex.
		_request = new BestHTTP.HTTPRequest( new Uri(path),
			(req, resp) => 
			{
				// Every end state clears WaitingForDownload; only Finished sets _tex.
				switch (req.State)
				{
				case BestHTTP.HTTPRequestStates.Finished:
					Debug.Log ("Downloaded from device completed ...");
					_request = null;
					_tex = resp.DataAsTexture2D;

					WaitingForDownload = false;
					break;
				
				default:
					_tex = null;
					WaitingForDownload = false;
					break;
				}
			});
		
		// Caching is turned off, so the file is read directly on every call.
		_request.DisableCache = true;
		_request.Send();
	}

	// =============================================================================//
	private void DownloadFromRemote(string url)
	{
		url = url.Replace("{size}", GameManager.Instance.appSettings.k_MediaImageDimensions);
		Debug.Log ("new URL =" + url);

		// While a request is processing, the new URL is dropped and the running request goes on.
		if (_request != null && _request.State == BestHTTP.HTTPRequestStates.Processing)
		{
			return;
		}

		_request = new BestHTTP.HTTPRequest(
			new Uri(url),
			(req, resp) => 
			{
				switch (req.State)
				{
				case BestHTTP.HTTPRequestStates.Finished:
					{
						Debug.Log ("Downloaded from remote completed ...");
						_request = null;

						_tex = resp.DataAsTexture2D;
						WaitingForDownload = false;

						// WaitingForDownload is already false, so IE_DisplayImage goes ahead and
						// shows the default background; returning here only skips the label reset.
						if( _tex == null )
						{
							Debug.LogError("VideoPlaer -> Null texture. Exit.");
							VRLogger.Log("VideoPlaer -> Null texture. Exit.");

							return;
						}

						// Puts back the text that the progress handler had replaced with
						// percentages.
						_loadingText.text = "Loading...";
					break;
					}
				case BestHTTP.HTTPRequestStates.Error:
				case BestHTTP.HTTPRequestStates.ConnectionTimedOut:
				case BestHTTP.HTTPRequestStates.TimedOut:
					{
						Debug.LogWarning("Media Player -> Error while downloading photo.");
						VRLogger.Log ("Media Player -> Error while downloading photo.");
						_request = null;
						_tex = null;

						WaitingForDownload = false;
						break;
					}

				default:
				_request = null;
				_tex = null;
				WaitingForDownload = false;
				break;
				}
			});

		_loadingText.text = "Loading...";
		_request.DisableCache = true;
		// Data is delivered in fragments of 1 MiB.
		_request.StreamFragmentSize = 1 * 1024 * 1024;
		_request.OnProgress += OnDownloadProgressHandlerPhoto;

		_request.Send();
	}

	// =============================================================================//
	void OnDownloadProgressHandlerPhoto (BestHTTP.HTTPRequest originalRequest, int downloaded, int downloadLength)
	{
		// Worked case: 512000 of 1024000 bytes gives 50. If downloadLength is 0, the float
		// division yields Infinity or NaN instead of throwing.
		float progress = (float)downloaded / downloadLength * 100f;
		
		VRLogger.Log ("Downloaded Photo: " + progress.ToString("F2") + "%", true, true);

		_loadingText.text = Mathf.FloorToInt(progress) + " % ";
		// At about 100 % the label goes back to "Loading..." while the texture is decoded.
		if( Mathf.Approximately (100f, progress) ) _loadingText.text = "Loading...";
	}

	// =============================================================================//
	private void CorrectUVs(MeshRenderer mr)
	{
		MeshFilter mf = mr.GetComponent<MeshFilter>();
		Check.Null( name, mf );
		
        // Reading mf.mesh gives this renderer its own mesh instance, so the shared mesh asset
        // isn't changed.
        Vector2[] uv = mf.mesh.uv;
        
        // Flips each v coordinate, so for example 0.25 becomes 0.75, which mirrors the texture
        // vertically.
        for ( int i = 0; i < uv.Length; i++ )
            uv[i] = new Vector2( uv[i].x, 1.0f - uv[i].y );

        mf.mesh.uv = uv;
	}
}
