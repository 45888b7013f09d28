/*
 * Drives one tile of a gaze-driven media gallery. The tile shows an item's thumbnail and titles,
 * lifts toward the viewer on gaze with play, favourite, info and download icons, and can fly into
 * a detail view with a paged description. Init resets the tile to a placeholder and stores the
 * media data, and Update then polls that data each frame: it swaps in the thumbnail once its bytes
 * exist and cuts the description into pages that fit the text box. Clicks go out through static
 * events, so one listener hears every tile, and favourite and download state come from the scene
 * manager. Start must record the resting position and rotation, because every return tween targets
 * them.
 */
using BestHTTP;
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using VRStandardAssets.Utils;

public class GalleryInteractiveButton : BaseVRInteractiveElement
{
    #region events
    /// <summary>
    /// Raised on a tile click and by the info and play icons; obj is the tile that raised it.
    /// </summary>
    public delegate void OnGIBClickDelegate(DB_MediaData md, GalleryInteractiveButton obj);
    public static event OnGIBClickDelegate OnGIBClick;

    public delegate void OnGIBOverDelegate(GalleryInteractiveButton obj);
    /// <summary>
    /// Raised on every gaze-over, before the placeholder and tween checks in OverHandler.
    /// </summary>
    public static event OnGIBOverDelegate OnGIBOver;

    /// <summary>
    /// Raised by the play icon and by the detail menu's play button, with the tile's current
    /// MediaData.
    /// </summary>
    public static event System.Action<DB_MediaData> OnShowMedia;
    /// <summary>
    /// True when the tile enters the detail view from the info icon; false when the back button or
    /// cancel input returns it to Thumb.
    /// </summary>
    public static event System.Action<bool> OnVideoDetailRequested;
    #endregion

    /// <summary>
    /// Null after Awake until Init receives data; Update and UpdateDownload do nothing while it is
    /// null.
    /// </summary>
    public DB_MediaData MediaData { get; private set; }

    [Header("References")]
    [SerializeField] private RawImage _mainRawImage;
    [SerializeField] private Text _title;
    [SerializeField] private Image _background_title;
    [SerializeField] private Text _subtitle;
    [SerializeField] private Image _background_subtitle;
    [SerializeField] private Image _overlay;
    [SerializeField] public DetailMenuItem _playIco;
    [SerializeField] public DetailMenuItem _favIco;
    [SerializeField] public DetailMenuItem _infoIco;
    [SerializeField] public DetailMenuItem _downloadIco;
    public StatusPanel statusPanel;
    public Text percentageLabel;
    private E_GalleryStyle _currentGalleryStyle;
    public E_GalleryStyle CurrentGalleryStyle { get; private set; }

    [Header("Appearance settings")]
    [SerializeField] private float _showHideDuration = 0.35f;
    [SerializeField] private float _showVideDetailDuration = 0.5f;
    [SerializeField] private float _gazeOverDuration = 0.5f;
    /// <summary>
    /// Added to the resting position on gaze-over; with the default (0,0,-1) the tile moves one
    /// unit along local -z.
    /// </summary>
    [SerializeField] private Vector3 _offset = new Vector3(0, 0, -1f);
    [SerializeField] private Ease _ease = Ease.InOutCirc;
    [SerializeField] private Vector3 _videoDetailPosition = new Vector3(0, 0, -1000f);
    private Vector3 _startPos;
    private Vector3 _startRot;
    /// <summary>
    /// Kept so OverHandler and OutHandler can skip while their own move is still playing.
    /// </summary>
    private Tween _overTween, _outTween;
    /// <summary>
    /// While false, Update rebuilds the description view on its next run; Init and the info icon
    /// reset it.
    /// </summary>
    private bool isDescriptionSet;
    /// <summary>
    /// Index into listDescPages; the arrows wrap it at both ends.
    /// </summary>
    private int nCurrentDescPage;

    [Header("Detail menu references")]
    [SerializeField] private GameObject _detailMenuHolder;
    [SerializeField] private GameObject _detailMenuBackground;
    [SerializeField] private DetailMenuItem _backButton;
    [SerializeField] private DetailMenuItem _favButton;
    [SerializeField] private DetailMenuItem _downloadButton;
    [SerializeField] private DetailMenuItem _playButton;
    [SerializeField] private Text _header;
    [SerializeField] private Text _subheader;
    [SerializeField] private Text _description;
    [SerializeField] private MenuIco _leftArrow;
    [SerializeField] private MenuIco _rightArrow;
    [SerializeField] private Text _pagingLabel;
    [SerializeField] private Sprite _playPhoto;
    [SerializeField] private Sprite _playVideo;
    [SerializeField] private Texture2D _defaultPlaceholderImage;

    [Header("Favourites")]
    [SerializeField] private Sprite _favNormal;
    [SerializeField] private Sprite _favSelected;
    [SerializeField] private Sprite _favDetailNormal;
    [SerializeField] private Sprite _favDetailSelected;

    [Header("Downloads")]
    [SerializeField] private Sprite _downloadNormal;
    [SerializeField] private Sprite _downloadSelected;
    [SerializeField] private Sprite _downloadDetailSelected;

    /// <summary>
    /// True from Init until Update loads the thumbnail; the gaze handlers and the info and play
    /// icons ignore the tile while it is set.
    /// </summary>
    public bool IsInitAsPlaceHolder { get; private set; }
    public bool IsGazeOver { get; private set; }
    /// <summary>
    /// When true and the scene query is AllDestinations, the tile shows its overlay and never shows
    /// the action icons.
    /// </summary>
    public bool isGalleryButton;

    /// <summary>
    /// Init(null) clears every text and shows the placeholder before the first frame, and Hide(0,
    /// 0) collapses the scale to zero so a later Show animates the tile in.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        Check.Null(name, _backButton);
        Check.Null(name, _playButton);
        Check.Null(name, _downloadButton);
        Check.Null(name, _favButton);
        Check.Null(name, _header);
        Check.Null(name, _subheader);
        Check.Null(name, _description);

        Check.Null(name, _mainRawImage);
        Check.Null(name, _title);
        Check.Null(name, _background_title);
        Check.Null(name, _subtitle);
        Check.Null(name, _background_subtitle);
        Check.Null(name, _overlay);
        Check.Null(name, _playIco);
        Check.Null(name, _favIco);
        Check.Null(name, _infoIco);
        Check.Null(name, _downloadIco);
        Check.Null(name, _leftArrow);
        Check.Null(name, _rightArrow);
        Check.Null(name, _pagingLabel);
        Check.Null(name, _detailMenuHolder);
        Check.Null(name, _detailMenuBackground);
        Check.Null(name, _favNormal);
        Check.Null(name, _favSelected);
        Check.Null(name, _favDetailNormal);
        Check.Null(name, _favDetailSelected);
        Check.Null(name, _downloadNormal);
        Check.Null(name, _downloadSelected);
        Check.Null(name, _downloadDetailSelected);
        Check.Null(name, _playPhoto);
        Check.Null(name, _playVideo);

		isGalleryButton = false;

        Init(null);
        IsGazeOver = false;

        //	the behaviour we want is that all the preview objects are displayed after the initial animation about the
        //	panel has happened
        Hide(0, 0);

        #region detail menu functionality
        // Returns to Thumb after a 0.35 s delay and tells listeners the detail view closed.
        _backButton.OnClick = delegate
        {
            Debug.Log("Gallery Interactive Button -> Back Button Clicked");
            SetAppearance(E_GalleryStyle.Thumb, 0.35f);
            if (OnVideoDetailRequested != null)
                OnVideoDetailRequested(false);
        };
        // Does nothing when the database manager reports no internet.
        _favIco.OnClick = delegate
        {
			if (!GameManager.Instance.db_manager.IsInternet())
				return;
            Debug.Log("Gallery Interactive Button -> FavIco Button Clicked");
            GameManager.Instance.sceneManager.MarkAsFavorite(MediaData);
        };
        // Icons are hidden before the placeholder and data checks, so they hide even when the
        // click is ignored.
        _infoIco.OnClick = delegate
        {
			if (!GameManager.Instance.db_manager.IsInternet())
				return;

            Debug.Log("Gallery Interactive Button -> InfoIco Button Clicked");
            HidePlayFavInfoDownload();
            if (IsInitAsPlaceHolder)
                return;
            if (MediaData == null)
                return;

            // A Video needs url and an Image needs urlTemplate; other media types pass these
            // checks.
            if (MediaData.mediaType == E_MediaType.Video && string.IsNullOrEmpty(MediaData.url))
                return;
            if (MediaData.mediaType == E_MediaType.Image && string.IsNullOrEmpty(MediaData.urlTemplate))
                return;

            if (OnGIBClick != null)
                OnGIBClick(MediaData, this);
            // Makes Update rerun the description block, so the detail view opens on page 1 with a
            // fresh paging label.
            isDescriptionSet = false;

            // Only a tile in Thumb style moves into the detail view; a click while already in
            // detail only raises OnGIBClick.
            if (CurrentGalleryStyle == E_GalleryStyle.Thumb)
            {
                SetAppearance(E_GalleryStyle.VideoDetail, 0.35f);
                if (OnVideoDetailRequested != null)
                    OnVideoDetailRequested(true);
            }
        };
        _downloadIco.OnClick = delegate
        {
			if (!GameManager.Instance.db_manager.IsInternet())
				return;

            Debug.Log("Gallery Interactive Button -> DownloadIco Button Clicked");
            HidePlayFavInfoDownload();
            GameManager.Instance.sceneManager.MarkAsDownload(MediaData);
        };
        _playIco.OnClick = delegate
        {
			// Offline, play goes on only if the scene manager reports the item downloaded; online
			// it always goes on.
			if (!GameManager.Instance.db_manager.IsInternet())
				if(!GameManager.Instance.sceneManager.CheckIfDownloaded(MediaData))
					return;

            Debug.Log("Gallery Interactive Button -> PlayIco Button Clicked");
            HidePlayFavInfoDownload();
            if (IsInitAsPlaceHolder)
                return;
            if (MediaData == null)
                return;

            if (MediaData.mediaType == E_MediaType.Video && string.IsNullOrEmpty(MediaData.url))
                return;
            if (MediaData.mediaType == E_MediaType.Image && string.IsNullOrEmpty(MediaData.urlTemplate))
                return;

            if (OnGIBClick != null)
                OnGIBClick(MediaData, this);

            if (OnShowMedia != null)
                OnShowMedia(MediaData);
        };
		// The detail menu buttons have no internet check, unlike the icons.
		_favButton.OnClick = delegate
		{
			Debug.Log("Gallery Interactive Button -> Fav Button Clicked");
			GameManager.Instance.sceneManager.MarkAsFavorite(MediaData);
		};

		_downloadButton.OnClick = delegate
		{
			Debug.Log("Gallery Interactive Button -> Download Button Clicked");
			GameManager.Instance.sceneManager.MarkAsDownload(MediaData);
		};

		_playButton.OnClick = delegate
		{
			Debug.Log("Gallery Interactive Button -> Play Button Clicked");
			if (OnShowMedia != null)
				OnShowMedia(MediaData);
		};

		// With no pages the arrow only unselects itself.
		_leftArrow.OnClick = delegate
		{
			_leftArrow.UnSelect();
			if (MediaData.poi.listDescPages.Count < 1) { return; }

			// Wraps backwards: with 3 pages and the index at 0, it moves to 2 and the label reads
			// "3 / 3".
			if (nCurrentDescPage <= 0)
				nCurrentDescPage = MediaData.poi.listDescPages.Count - 1;
			else
				nCurrentDescPage--;

			_description.text = MediaData.poi.listDescPages[nCurrentDescPage];
			_pagingLabel.text = string.Format("{0} / {1}", nCurrentDescPage + 1, MediaData.poi.listDescPages.Count);
		};

		_rightArrow.OnClick = delegate
		{
			_rightArrow.UnSelect();
			if (MediaData.poi.listDescPages.Count < 1) { return; }

			// Wraps forwards: with 3 pages and the index at 2, it moves to 0 and the label reads
			// "1 / 3".
			if (nCurrentDescPage >= MediaData.poi.listDescPages.Count - 1)
				nCurrentDescPage = 0;
			else
				nCurrentDescPage++;

			_description.text = MediaData.poi.listDescPages[nCurrentDescPage];
			_pagingLabel.text = string.Format("{0} / {1}", nCurrentDescPage + 1, MediaData.poi.listDescPages.Count);
		};
        #endregion
    }

	protected override void Start()
	{
		base.Start();

		// Captured here rather than in Awake; every return tween in OutHandler and SetAppearance
		// goes back to these values.
		_startPos = transform.localPosition;
		_startRot = transform.localEulerAngles;
		CurrentGalleryStyle = E_GalleryStyle.Thumb;

		// The detail menu starts hidden, so the tile first appears in its thumbnail look.
		_detailMenuHolder.SetActive(false);
		_detailMenuBackground.SetActive(false);

        // The cancel input leaves the detail view the same way the back button does; in Thumb
        // style it does nothing.
        GameManager.Instance.vrInput.OnCancel += delegate
        {
            if (CurrentGalleryStyle == E_GalleryStyle.VideoDetail)
            {
                SetAppearance(E_GalleryStyle.Thumb, 0.35f);
                if (OnVideoDetailRequested != null)
                    OnVideoDetailRequested(false);
            }
        };
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// While enabled, any item marked as favourite makes this tile recheck its own heart
		// sprite.
		CyradexSceneManager.OnMarkedAsFavorite += UpdateFav;
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		CyradexSceneManager.OnMarkedAsFavorite -= UpdateFav;
	}

	private void OnDestroy()
	{
	}

	/// <summary>
	/// Nothing runs until both MediaData and its poi are set, so even the thumbnail waits for poi.
	/// </summary>
	void Update()
	{
		if (MediaData == null)
			return;
		if (MediaData.poi == null)
			return;
		#region move to update method
		// isThumbSet limits this to one load per Init. LoadImage resizes the 0x0 texture to the
		// image, then the tile stops being a placeholder and _col is enabled.
		if (!isThumbSet && MediaData.thumbData != null)
		{
			Texture2D tex = new Texture2D(0, 0, TextureFormat.ARGB32, false);
			tex.LoadImage(MediaData.thumbData);
			
			IsInitAsPlaceHolder = false;
			_col.enabled = true;
            UpdateLook(tex, false);
			isThumbSet = true;
		}
		#endregion

		#region move to update method
		if (!isDescriptionSet)
		{
			if (MediaData.poi.descSet)
			{
				// Pages are built only while the list is empty and a description exists. Clearing
				// description afterwards makes later runs on this poi reuse the list.
				if (MediaData.poi.listDescPages.Count <= 0 && MediaData.poi.description != null)
				{
					// get info on how much characters will be shown in that screen for specific dimensions of the textbox and other settings
					TextGenerationSettings v_settings = _description.GetGenerationSettings(new Vector2(_description.rectTransform.rect.width, _description.rectTransform.rect.height));
					TextGenerator v_generator = new TextGenerator();

					// Each pass lays out the remaining text and takes characterCountVisible
					// characters as one page. For 1000 characters with 400 fitting per box, pages
					// cover 0-399, 400-799 and 800-999. An empty description gives one empty page,
					// because the do-while runs once and the start stays at 0.
					int nCurrentChunkStart = 0;
					int nChunkCharacterLength = 0;
					do
					{
						string sSubstring = MediaData.poi.description.Substring(nCurrentChunkStart);
						v_generator.Populate(sSubstring, v_settings);
						nChunkCharacterLength = v_generator.characterCountVisible;
						// Nothing fits, e.g. leading blank lines or a tiny box: the rest is the last page.
						if (nChunkCharacterLength <= 0)
							nChunkCharacterLength = sSubstring.Length;

						MediaData.poi.listDescPages.Add(sSubstring.Substring(0, nChunkCharacterLength));
						nCurrentChunkStart += nChunkCharacterLength;

					} while (nCurrentChunkStart < MediaData.poi.description.Length);

					MediaData.poi.description = null;
				}

				// The label is always set, but the arrows and label are shown only when there is
				// more than one page; with one page the label stays disabled from Init.
				if(MediaData.poi.listDescPages.Count > 0)
				{
					_description.text = MediaData.poi.listDescPages[0];
					nCurrentDescPage = 0;
					_pagingLabel.text = string.Format("{0} / {1}", nCurrentDescPage + 1, MediaData.poi.listDescPages.Count);

					if (MediaData.poi.listDescPages.Count > 1)
					{
						_leftArrow.Show(0.2f);
						_rightArrow.Show(0.4f);
						_pagingLabel.enabled = true;
					}
				}

				// Set only inside the descSet branch, so while descSet is false the check repeats
				// every frame.
				isDescriptionSet = true;
			}
		}
		#endregion
	}

	protected override void OverHandler()
	{
		if (OnGIBOver != null) { OnGIBOver(this); }

        // Skips placeholders and repeats while the lift tween plays; the next check keeps gaze
        // moving onto an icon from retriggering the lift.
        if (IsInitAsPlaceHolder || (_overTween != null && _overTween.IsPlaying()))
			return;

		if (_playIco.IsGazeOver || _favIco.IsGazeOver || _infoIco.IsGazeOver || _downloadIco.IsGazeOver)
			return;

        IsGazeOver = true;
        _overTween = transform.DOLocalMove(_startPos + _offset, _gazeOverDuration).SetEase(_ease);

        // The tile still lifts, but gallery buttons in the AllDestinations query stop here without
        // icons.
        if(isGalleryButton && GameManager.Instance.sceneManager.eQuery == E_QueryType.AllDestinations)
        {
            return;
        }

		// Play appears when online or when the item is downloaded; favourite, info and download
		// appear only online.
		if (GameManager.Instance.db_manager.IsInternet() 
			|| GameManager.Instance.sceneManager.CheckIfDownloaded(MediaData))
			_playIco.Show();

		if (GameManager.Instance.db_manager.IsInternet())
		{
			_favIco.Show();
			_infoIco.Show();
			_downloadIco.Show();
		}
    }

	protected override void OutHandler()
	{
		if (IsInitAsPlaceHolder || (_outTween != null && _outTween.IsPlaying()))
			return;

		// While gaze rests on any icon the tile stays lifted and its icons stay visible.
		if (_playIco.IsGazeOver || _favIco.IsGazeOver || _infoIco.IsGazeOver || _downloadIco.IsGazeOver)
			return;

		IsGazeOver = false;
		_outTween = transform.DOLocalMove(_startPos, _gazeOverDuration).SetEase(_ease);
        HidePlayFavInfoDownload();
    }
    
    private bool isThumbSet;

    /// <summary>
    /// No placeholder or data check here, so listeners may receive a null MediaData.
    /// </summary>
    protected override void ClickHandler()
    {
        if (OnGIBClick != null)
            OnGIBClick(MediaData, this);
    }

    /// <summary>
    /// Resets all per-item state and must run before Show. _col stays disabled until Update loads
    /// the thumbnail for this data.
    /// </summary>
    public void Init(DB_MediaData data){
        MediaData = data;
        _title.text = string.Empty;
        _subtitle.text = string.Empty;

		isDescriptionSet = false;
		nCurrentDescPage = 0;
        isThumbSet = false;

		_leftArrow.Hide();
		_rightArrow.Hide();
		_pagingLabel.enabled = false;

        _background_title.enabled = false;
        _background_subtitle.enabled = false;
        _overlay.enabled = false;
        percentageLabel.text = string.Empty;

		// Image items get the photo sprite; every other type, and null data, gets the video
		// sprite.
		if (data != null && data.mediaType == E_MediaType.Image)
		{
			_playIco.SetSprite(_playPhoto);
			_playButton.SetSprite(_playPhoto);
		}
		else
		{
			_playIco.SetSprite(_playVideo);
			_playButton.SetSprite(_playVideo);
		}

		HidePlayFavInfoDownload();
        
        IsInitAsPlaceHolder = true;
		_col.enabled = false;

        // isComingSoon true clears every title, header and description text and leaves the heart
        // unselected.
        UpdateLook(_defaultPlaceholderImage, true);
    }

    public void Show(float delay, float duration = -1, float fScale = 1f)
    {
        // -1 marks "use _showHideDuration", compared with Approximately because it is a float.
        var _duration = !Mathf.Approximately(duration, -1f) ? duration : _showHideDuration;
		Vector3 v3_DestinationScale = Vector3.one;
		if(!Mathf.Approximately(fScale, 1.0f))
		{
			// Any other scale shrinks x and y but fixes z at 0.1; Show(0, -1, 0.8f) targets (0.8,
			// 0.8, 0.1).
			v3_DestinationScale = new Vector3(fScale, fScale, 0.1f);
		}
			
        // _col is enabled only once the scale-in completes; the image fade starts 0.3 s after the
        // scale delay.
        transform.DOScale(v3_DestinationScale, _duration).SetEase(_ease).SetDelay(delay).OnComplete(()=>{
			_col.enabled = true;
        });
        _mainRawImage.DOFade_AH(1, _duration, delay + 0.3f, _ease);

        Heart(GameManager.Instance.sceneManager.CheckIfFavorited(MediaData));
        // Also refreshes the heart, and this call does nothing if the tile is already in Thumb
        // style.
        SetAppearance(E_GalleryStyle.Thumb, 0);
    }

    public void Hide(float delay, float duration = -1)
    {
        var _duration = !Mathf.Approximately(duration, -1f) ? duration : _showHideDuration;
		// Disabled at once rather than at the end of the shrink, so the tile ignores input while
		// it disappears.
		_col.enabled = false;
        transform.DOScale(Vector3.zero, _duration).SetEase(_ease).SetDelay(delay);
        _mainRawImage.DOFade_AH(0, _duration, delay, _ease);
    }

    private void SetAppearance(E_GalleryStyle style, float delay)
    {
		// Repeat requests return early, so calling Show on a tile already in Thumb style starts no
		// tweens.
		if (CurrentGalleryStyle == style)
			return;

		CurrentGalleryStyle = style;

		switch (style)
		{
			case E_GalleryStyle.Thumb:
				// Thumb: _col comes back only when the move home completes; rotation and move
				// share the same duration and delay.
				_col.enabled = false;
				StartCoroutine(IE_ShowVideoDetailsNavigation(false));
				transform.DOLocalRotate(_startRot, _showVideDetailDuration).SetDelay(delay).SetEase(_ease);
				transform.DOLocalMove(_startPos, _showVideDetailDuration).SetDelay(delay).OnComplete(()=>{
					_col.enabled = true;
				});
				break;
			case E_GalleryStyle.VideoDetail:
				// VideoDetail: _col is disabled, and nothing in this branch enables it again.
				_col.enabled = false;
				StartCoroutine(IE_ShowVideoDetailsNavigation(true));
				transform.DOLocalRotate(Vector3.zero, _showVideDetailDuration).SetDelay(delay).SetEase(_ease);
				transform.DOLocalMove(_videoDetailPosition, _showVideDetailDuration).SetDelay(delay);
				break;
		}
    }

	public void HidePlayFavInfoDownload() {
		_playIco.Hide();
		_favIco.Hide();
		_infoIco.Hide();
		_downloadIco.Hide();
	}

    /// <summary>
    /// Reads MediaData.poi when isComingSoon is false, so that path is reached only from Update
    /// after its poi check.
    /// </summary>
    private void UpdateLook(Texture2D tex, bool isComingSoon = false)
    {
		VRInteractiveItem v_interactiveItem = GetComponent<VRInteractiveItem>();
		if(v_interactiveItem != null)
		{
			// Cleared on every call; only the AllDestinations gallery case sets it back to true.
			v_interactiveItem.m_selectionTarget = false;
		}

        if(isComingSoon)
        {
            _title.text = string.Empty;
            _subtitle.text = string.Empty;
            _header.text = string.Empty;
            _subheader.text = string.Empty;
            _description.text = string.Empty;
        }
        else
        {
            _title.text = MediaData.title;
            _header.text = MediaData.title;
			// A Photo whose suffix equals the best-of video suffix shows the best-of photo suffix
			// instead.
			if (MediaData.mediaType == E_MediaType.Photo && MediaData.poi.name_suffix.Equals(AppSettings.k_BestOfVideoSuffix))
			{
				_subtitle.text = AppSettings.k_BestOfPhotoSuffix;
                _subheader.text = AppSettings.k_BestOfPhotoSuffix;
			}
			else
			{
				_subtitle.text = MediaData.poi.name_suffix;
				_subheader.text = MediaData.poi.name_suffix;
			}

            if (isGalleryButton && GameManager.Instance.sceneManager.eQuery == E_QueryType.AllDestinations)
            {
                _overlay.enabled = true;
                HidePlayFavInfoDownload();

				if (v_interactiveItem != null)
				{
					v_interactiveItem.m_selectionTarget = true;
				}
            }
            else
            {
                _background_title.enabled = true;
                _background_subtitle.enabled = true;

                // Width is (preferredWidth + 30) / 460 and height is (preferredHeight + 6) / 70,
                // each capped at 1; a 200 x 29 title gives 230/460 and 35/70, a scale of 0.5 on
                // both. The subtitle uses 40 for height.
                _background_title.transform.localScale = new Vector3(Mathf.Min(((_title.preferredWidth + 20) + 10) / 460f, 1f), Mathf.Min((_title.preferredHeight + 6) / 70f, 1f));
                _background_subtitle.transform.localScale = new Vector3(Mathf.Min(((_subtitle.preferredWidth + 20) + 10) / 460f, 1f), Mathf.Min((_subtitle.preferredHeight + 6) / 40f, 1f));
                UpdateDownload();
            }
        }

        Heart(!isComingSoon && (GameManager.Instance.sceneManager.CheckIfFavorited(MediaData)));
        
        // Thumbnails made in Update belong to this tile and are destroyed when replaced; the
        // shared placeholder asset is kept.
        if(_mainRawImage.texture != null && _mainRawImage.texture != _defaultPlaceholderImage)
            Destroy(_mainRawImage.texture);
        // Alpha starts at 0 so the new texture fades in over one second.
        this._mainRawImage.color = new Color(1, 1, 1, 0);
        _mainRawImage.texture = tex;
        _mainRawImage.DOFade_AH(1, 1f, 0, Ease.OutExpo);
    }

    private void UpdateFav()
    {
        Heart(GameManager.Instance.sceneManager.CheckIfFavorited(MediaData));
    }

    /// <summary>
    /// Downloaded means the scene manager says so and a file with the URL's last path segment
    /// exists in persistentDataPath; a URL path ending in /media/clip.mp4 maps to clip.mp4 there.
    /// </summary>
    public void UpdateDownload()
    {
        if (this.MediaData == null)
            return;
        bool isDownloadedAndExist = GameManager.Instance.sceneManager.CheckIfDownloaded(MediaData);
        var playVideoUrl = this.MediaData.url;
        if (this.MediaData.mediaType == E_MediaType.Image)
            playVideoUrl = this.MediaData.urlTemplate;
        // With no URL for the media type the sprites keep their current state.
        if (string.IsNullOrEmpty(playVideoUrl))
            return;
        var url = new System.Uri(playVideoUrl);
        var fileName = System.IO.Path.GetFileName(url.LocalPath);
        var fileOnDevice = System.IO.Path.Combine(Application.persistentDataPath, fileName);
        // Downloaded items get the selected sprites and both components are set to enabled =
        // false; otherwise both return to the normal sprite and enabled = true.
        if (isDownloadedAndExist && System.IO.File.Exists(fileOnDevice))
        {
            _downloadIco.SetSprite(_downloadSelected);
			_downloadIco.enabled = false;
            _downloadButton.SetSprite(_downloadDetailSelected);
			_downloadButton.enabled = false;
        }
        else
        {
            _downloadIco.SetSprite(_downloadNormal);
			_downloadIco.enabled = true;
            _downloadButton.SetSprite(_downloadNormal);
			_downloadButton.enabled = true;
        }
    }

    private void Heart(bool b)
    {
        Debug.Log("Item was previously favorited: " + b);
        if (b)
        {
            _favIco.SetSprite(_favSelected);
            _favButton.SetSprite(_favDetailSelected);
        }
        else
        {
            _favIco.SetSprite(_favNormal);
            _favButton.SetSprite(_favDetailNormal);
        }
    }

    /// <summary>
    /// Opening swaps the title labels for the header labels, waits delay (1 s by default), then
    /// shows back, favourite, play and download at 0.2, 0.4, 0.6 and 0.8 s.
    /// </summary>
    private IEnumerator IE_ShowVideoDetailsNavigation(bool show, float delay = 1f)
    {
        float del = 0.2f;

        if (show)
        {
            _detailMenuHolder.SetActive(true);
            _detailMenuBackground.SetActive(true);
            _header.enabled = true;
            _subheader.enabled = true;
            _description.enabled = true;

            _title.enabled = false;
            _subtitle.enabled = false;
            _background_title.enabled = false;
            _background_subtitle.enabled = false;

			yield return new WaitForSeconds(delay);

            int i = 1;
            _backButton.Show(del * i++);
            _favButton.Show(del * i++);
            _playButton.Show(del * i++);
            _downloadButton.Show(del * i++);
        }
        else
        {
            int i = 1;
            // Closing hides in a different order, with download before play, and the wait below is
            // 0.2 * 5 = 1.0 s, because i has reached 5 after four increments.
            _backButton.Hide(del * i++);
            _favButton.Hide(del * i++);
            _downloadButton.Hide(del * i++);
            _playButton.Hide(del * i++);

			_leftArrow.Hide(0.2f);
			_rightArrow.Hide(0.4f);

			yield return new WaitForSeconds(del * i++);
			// Info pressed again meanwhile: the detail view stays.
			if (CurrentGalleryStyle == E_GalleryStyle.VideoDetail)
				yield break;
            _header.enabled = false;
            _subheader.enabled = false;
            _description.enabled = false;
			_pagingLabel.enabled = false;

            _detailMenuHolder.SetActive(false);
            _detailMenuBackground.SetActive(false);

            _title.enabled = true;
            _subtitle.enabled = true;
            _background_title.enabled = true;
            _background_subtitle.enabled = true;
        }
    }

	/// <summary>
	/// Progress in percent: 512 of 2048 bytes logs 25.00.
	/// </summary>
	private void OnDownloadProgressHandler(HTTPRequest originalRequest, int downloaded, int downloadLength) {    
		float progressWhole = (float)downloaded / downloadLength * 100;
		VRLogger.Log("Downloaded: " + progressWhole.ToString("F2") + "%", true, true);
	}
}
