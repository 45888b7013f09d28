/*
 * Runs a browser scene for 360 photos and videos. The left menu picks a query (best of,
 * destinations, favourites, downloads), the top menu picks a continent, and the video and photo
 * icons pick a media type. SetItemsList points _all360MediaData at the matching source list,
 * GetMediaListForType filters it by type into _parsedDataForCurrentGallery, and
 * IE_CreateGalleryForMediaType pages that list onto the gallery buttons. Button events set
 * CurrentMediaData or open media full screen through GameManager.Instance.mediaPlayer, and each
 * shown item is added to a history strip. Favourites and finished downloads are kept in two maps
 * and written to persistentDataPath with BinaryFormatter. Downloads stream to files through
 * BestHTTP requests. Awake first bends the world-space UI onto a cylinder of radius 5000.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using DG.Tweening;
using BestHTTP;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.UI;
using DORTENOR.Helpers;

public class CyradexSceneManager : MonoBehaviour
{
  #region DATA
  /// <summary>
  /// Raised at the end of IE_FirstLaunch, and again in IE_BackFromFullScreen once the fade-in has
  /// finished.
  /// </summary>
  public static event Action OnPreloadComeplete;
  /// <summary>
  /// Raised after every add and every remove in MarkAsFavorite, once the favourites file has been
  /// rewritten.
  /// </summary>
  public static event Action OnMarkedAsFavorite;

  #region FIELDS
  [Header("Spinner")]
  [SerializeField] private GameObject _bufferSpinner;

  [Header("Gallery and Slideshow")]
  [SerializeField] private GalleryInteractiveButton[] galleryButtons;
  /// <summary>
  /// The size of this array is the history page size: TotalHistoryPages and HandleHistoryButtons
  /// both divide or step by historyButtons.Length.
  /// </summary>
  [SerializeField] private GalleryInteractiveButton[] historyButtons;
  [SerializeField] private GameObject _labelHistory;
  [SerializeField] private Text _textMessage;

  [Header("Left Menu Items")]
  [SerializeField] private MenuIco _menuBestOf;
  [SerializeField] private MenuIco _menuDestinations;
  [SerializeField] private MenuIco _menuFavourites;
  [SerializeField] private MenuIco _menuDownloads;
  [SerializeField] private MenuIco _menuVideo;
  [SerializeField] private MenuIco _menuPhoto;
  [SerializeField] private GameObject _menuLogo;

  [Header("Top Menu Items")]
  [SerializeField] private MenuIco _menuAll;
  [SerializeField] private MenuIco _menuEurope;
  [SerializeField] private MenuIco _menuAmerica;
  [SerializeField] private MenuIco _menuAsia;
  [SerializeField] private MenuIco _menuAutralia;
  [SerializeField] private MenuIco _menuAfrica;

  [Header("Top Label")]
  [SerializeField] private DetailMenuItem _backTopLabel;
  [SerializeField] private Text _textTopLabel;

  [Header("Full Screen Controls")]
  [SerializeField] private DetailMenuItem _previousButton;
  [SerializeField] private DetailMenuItem _nextButton;
  [SerializeField] private DetailMenuItem _addToFavButton;
  [SerializeField] private DetailMenuItem _backButton;
  [SerializeField] private SlideshowDetailMenuItem _slideShowButton;
  /// <summary>
  /// Seconds handed to the slideshow button's countdown after each photo in IE_SlideShow; videos
  /// ignore it and run until they end.
  /// </summary>
  [SerializeField] private float _slideShowDelay = 4.0f;
  [SerializeField] private Text _fullScreenTitle;

  [Header("Gallery paging")]
  [SerializeField] private MenuIco _leftArrow;
  [SerializeField] private MenuIco _rightArrow;
  [SerializeField] private Text _pagingLabel;

  [Header("History paging")]
  [SerializeField] private MenuIco _leftHistoryArrow;
  [SerializeField] private MenuIco _rightHistoryArrow;
  [SerializeField] private Text _pagingHistoryLabel;

  [Header("Background")]
  [SerializeField] private MeshRenderer _backgroundMenu;
  [SerializeField] private MeshRenderer _backgroundHistory;

  [Header("Fade Panel")]
  [SerializeField] private Image _fadeLogo;

  [SerializeField] private Text _textHeader;
  [SerializeField] private Text _textBody;
  #endregion

  #region LIBRARIES
  /// <summary>
  /// Keyed by media guid, so marking the same guid twice replaces the entry rather than adding a
  /// second one. Filled from disk in Start, written back by SaveFavourites.
  /// </summary>
  public Dictionary<string, DB_MediaData> favouritesMap = new Dictionary<string, DB_MediaData>();
  /// <summary>
  /// Keyed by media guid. An entry exists from the moment a download starts; finished turns true
  /// only when the stream completes, and SaveDownloads keeps only finished entries.
  /// </summary>
  public Dictionary<string, DB_DownloadData> downloadsMap = new Dictionary<string, DB_DownloadData>();
  #endregion

  #region HELPERS
  /// <summary>
  /// Position of CurrentMediaData inside _parsedDataForCurrentGallery, used by next, previous and
  /// the slideshow. It is -1 when the selected media is not in the current gallery, for example
  /// after a click on a history button.
  /// </summary>
  private int _indexGallery = -1;
  private MenuIco ActiveTopMenutItem;
  private MenuIco ActiveLeftMenutItem;
  /// <summary>
  /// Last internet state seen by Update. It starts true, so being offline on the first frame counts
  /// as a change and triggers a refresh.
  /// </summary>
  private bool _oldInternet = true;
  /// <summary>
  /// Set by gallery and history clicks, by full-screen stepping and by the slideshow. The setter
  /// logs the title only for non-null values.
  /// </summary>
  public DB_MediaData CurrentMediaData
  {
    get
    {
      return _currentMediaData;
    }
    private set
    {
      _currentMediaData = value;
      if(_currentMediaData != null)
        Debug.Log("Scene Manager -> Data successfully assigned : " + value.title);
    }
  }

  /// <summary>
  /// True while the IE_SlideShow loop should keep running. It is toggled by starting IE_SlideShow
  /// with !SlideShow.
  /// </summary>
  public bool SlideShow { get; private set; }

  /// <summary>
  /// eQuery, eContinent, eCurrentGallery and mdCity together decide what SetItemsList and
  /// GetMediaListForType put in the gallery.
  /// </summary>
  public E_QueryType eQuery;
  public E_Continent eContinent;
  public E_MediaType eCurrentGallery;
  /// <summary>
  /// The destination clicked in the destinations view; its poi.city is the key looked up in
  /// _dest360Map.
  /// </summary>
  public DB_MediaData mdCity;
  /// <summary>
  /// Turns FullScreen only after IE_GoFullScreen has finished displaying the media, and returns to
  /// Default in IE_BackFromFullScreen. The back button and ShowAllThumbsAndMenu both depend on this
  /// value.
  /// </summary>
  public E_SceneState SceneState { get; private set; }
  #endregion

  #region BACKEND
  /// <summary>
  /// The best-of lists are replaced as whole references by OnBestOfParsed, not copied. They start
  /// empty, so a gallery built before parsing shows nothing.
  /// </summary>
  private List<DB_MediaData> _bestOfMediaData = new List<DB_MediaData>();
  private List<DB_MediaData> _bestOfMediaDataEurope = new List<DB_MediaData>();
  private List<DB_MediaData> _bestOfMediaDataAmerica = new List<DB_MediaData>();
  private List<DB_MediaData> _bestOfMediaDataAsia = new List<DB_MediaData>();
  private List<DB_MediaData> _bestOfMediaDataAustralia = new List<DB_MediaData>();
  private List<DB_MediaData> _bestOfMediaDataAfrica = new List<DB_MediaData>();

  /// <summary>
  /// The destination lists are replaced as whole references by OnDestinationsParsed.
  /// </summary>
  private List<DB_MediaData> _destMediaData = new List<DB_MediaData>();
  private List<DB_MediaData> _destMediaDataEurope = new List<DB_MediaData>();
  private List<DB_MediaData> _destMediaDataAmerica = new List<DB_MediaData>();
  private List<DB_MediaData> _destMediaDataAsia = new List<DB_MediaData>();
  private List<DB_MediaData> _destMediaDataAustralia = new List<DB_MediaData>();
  private List<DB_MediaData> _destMediaDataAfrica = new List<DB_MediaData>();

  /// <summary>
  /// Maps a city name to that city's media. Read only by the AllDestinationsCity branch of
  /// SetItemsList.
  /// </summary>
  private Dictionary<string, List<DB_MediaData>> _dest360Map = new Dictionary<string, List<DB_MediaData>>();

  /// <summary>
  /// The unfiltered list for the current query. It points at one of the lists above, or at a fresh
  /// list built by GetFavouritesList or GetDownloadsList.
  /// </summary>
  private List<DB_MediaData> _all360MediaData = new List<DB_MediaData>();
  /// <summary>
  /// The same list instance for the lifetime of the object; it is cleared and refilled in place.
  /// Paging, full-screen stepping and the slideshow all index into it.
  /// </summary>
  private List<DB_MediaData> _parsedDataForCurrentGallery = new List<DB_MediaData>();
  /// <summary>
  /// Ordered oldest first and newest last, with at most one entry per guid. HandleHistoryButtons
  /// reads it from the end, so the newest item shows first.
  /// </summary>
  private List<DB_MediaData> _historyData = new List<DB_MediaData>();

  /// <summary>
  /// Zero-based page of the history strip, wrapped by Helpers.mod in the history arrow handlers.
  /// </summary>
  private int _currentHistoryPage;
  private DB_MediaData _currentMediaData;
  private int _currentPage;
  /// <summary>
  /// Remembers the destinations page when a city is opened, so the back label can return to the
  /// same page. Most left-menu and type changes reset it to 0.
  /// </summary>
  private int _savedDestinationPage;
  private Coroutine _slideShowCoroutine;
  private Coroutine _dispImageCoroutine;
  private Coroutine _updateCountDownCoroutine;

  /// <summary>
  /// Ceiling division of the filtered count by the page size. With a page size of 9, 20 items give
  /// ceil(2.22) = 3 pages, and an empty gallery gives 0.
  /// </summary>
  public int TotalGalleryPages
  {
    get { return (int)Mathf.Ceil((float)_parsedDataForCurrentGallery.Count / AppSettings.k_MaxGalleryCount); }
  }

  /// <summary>
  /// Ceiling division by the number of history buttons. For example, 7 items on 3 buttons give 3
  /// pages.
  /// </summary>
  public int TotalHistoryPages
  {
    get { return (int)Mathf.Ceil((float)_historyData.Count / historyButtons.Length); }
  }

  /// <summary>
  /// Stays true until IE_FirstLaunch finishes. While it is set, IE_CreateGalleryForMediaType first
  /// waits 4 seconds, so galleries built by early parse callbacks appear after the intro fade.
  /// </summary>
  private bool _bStartingUp = true;
  #endregion
  #endregion

  #region UNITY
  private void Awake()
  {
    #region CHECK NULL STUFF
    // Every serialized reference used below goes through Check.Null with this object's name,
    // before the bending code dereferences them.
    Check.Null(this.name, _bufferSpinner);
    Check.Null(this.name, _labelHistory);
    Check.Null(this.name, _backTopLabel);
    Check.Null(this.name, _textTopLabel);
    Check.Null(this.name, _menuBestOf);
    Check.Null(this.name, _menuDestinations);
    Check.Null(this.name, _menuFavourites);
    Check.Null(this.name, _menuDownloads);
    Check.Null(this.name, _menuVideo);
    Check.Null(this.name, _menuPhoto);
    Check.Null(this.name, _menuLogo);
    Check.Null(this.name, _menuAll);
    Check.Null(this.name, _menuEurope);
    Check.Null(this.name, _menuAmerica);
    Check.Null(this.name, _menuAsia);
    Check.Null(this.name, _menuAutralia);
    Check.Null(this.name, _menuAfrica);
    Check.Null(this.name, _previousButton);
    Check.Null(this.name, _nextButton);
    Check.Null(this.name, _backButton);
    Check.Null(this.name, _addToFavButton);
    Check.Null(this.name, _slideShowButton);
    Check.Null(this.name, _backgroundMenu);
    Check.Null(this.name, _backgroundHistory);
    Check.Null(this.name, _leftArrow);
    Check.Null(this.name, _rightArrow);
    Check.Null(this.name, _pagingLabel);
    Check.Null(this.name, _leftHistoryArrow);
    Check.Null(this.name, _rightHistoryArrow);
    Check.Null(this.name, _pagingHistoryLabel);
    Check.Null(this.name, _fadeLogo);
    Check.Null(this.name, _textHeader);
    Check.Null(this.name, _textBody);
    Check.Null(this.name, _textMessage);
    #endregion

    #region MESHES
    // Each background becomes a curved strip mesh. RadialMesh reads the renderer's local position
    // and scale and then resets them to zero and one, so it must run only once per renderer.
    this.RadialMesh(_backgroundMenu);
    this.RadialMesh(_backgroundHistory);
    #endregion

    #region FIXING Z DEPTH
    // Each menu object's canvas children are bent onto the cylinder, and its colliders are moved
    // to their average depth so clicks still hit the bent graphics.
    this.RadialShift(_menuBestOf.gameObject);
    this.RadialShift(_menuDestinations.gameObject);
    this.RadialShift(_menuFavourites.gameObject);
    this.RadialShift(_menuDownloads.gameObject);
    this.RadialShift(_menuVideo.gameObject);
    this.RadialShift(_menuPhoto.gameObject);
    this.RadialShift(_menuLogo.gameObject);
    this.RadialShift(_menuAll.gameObject);
    this.RadialShift(_menuEurope.gameObject);
    this.RadialShift(_menuAsia.gameObject);
    this.RadialShift(_menuAutralia.gameObject);
    this.RadialShift(_menuAfrica.gameObject);
    this.RadialShift(_menuAmerica.gameObject);

    this.RadialShift(_labelHistory.gameObject);
    this.RadialShift(_leftHistoryArrow.gameObject);
    this.RadialShift(_rightHistoryArrow.gameObject);
    this.RadialShift(_pagingHistoryLabel.gameObject);

    this.RadialShift(_leftArrow.gameObject);
    this.RadialShift(_rightArrow.gameObject);
    this.RadialShift(_pagingLabel.gameObject);

    this.RadialShift(_backTopLabel.gameObject);
    this.RadialShift(_textTopLabel.gameObject);
    this.RadialShift(_textMessage.gameObject);

    // Buttons take the GalleryInteractiveButton overload, which also places the icon colliders.
    // The isGalleryButton flag is what lets the click handler tell a gallery click from a history
    // click.
    foreach(GalleryInteractiveButton button in galleryButtons)
    {
      this.RadialShift(button);
      button.isGalleryButton = true;
    }
    foreach(GalleryInteractiveButton button in historyButtons)
    {
      this.RadialShift(button);
      button.isGalleryButton = false;
    }
    #endregion

    // Start-up state: Default scene, videos, all continents, best of. The backgrounds, labels and
    // logo stay hidden until IE_FirstLaunch calls ShowAllThumbsAndMenu.
    this.SceneState = E_SceneState.Default;
    this.SlideShow = false;
    this._pagingLabel.enabled = false;
    this._pagingHistoryLabel.enabled = false;
    this._backgroundHistory.enabled = false;
    this._backgroundMenu.enabled = false;
    this._labelHistory.SetActive(false);
    this._menuLogo.SetActive(false);
    this._textTopLabel.enabled = false;
    this.eCurrentGallery = E_MediaType.Video;
    this.ActiveTopMenutItem = this._menuAll;
    this.eContinent = E_Continent.All;
    this.mdCity = null;
    this.ActiveLeftMenutItem = this._menuBestOf;
    this.eQuery = E_QueryType.BestOf;

    // These static button events are subscribed here and removed in OnDisable.
    GalleryInteractiveButton.OnGIBClick += this.OnGalleryInteractiveButtonClickHandler;
    GalleryInteractiveButton.OnGIBOver += OnGalleryInteractiveButtonOverHandler;

    #region EVENT HANDLERS
    // Next and previous step by one from _indexGallery; ShowMediaOnFullScreen wraps the result
    // with Helpers.mod across the filtered gallery.
    this._nextButton.OnClick = delegate()
    {
      this.ShowMediaOnFullScreen(this._indexGallery + 1);
    };
    this._previousButton.OnClick = delegate()
    {
      this.ShowMediaOnFullScreen(this._indexGallery - 1);
    };
    this._addToFavButton.OnClick = delegate()
    {
      this.MarkAsFavorite(this.CurrentMediaData);
    };
    // Acts only in full screen. Update also calls this delegate directly when the internet state
    // changes.
    this._backButton.OnClick = delegate()
    {
      if(this.SceneState == E_SceneState.FullScreen)
        StartCoroutine(this.IE_BackFromFullScreen());
    };
    // For photos this starts or stops IE_SlideShow by passing the inverted flag; for videos the
    // media player handles the slideshow. CurrentMediaData must be set before this button is
    // pressed.
    this._slideShowButton.OnClick = delegate()
    {
      if(this.CurrentMediaData.mediaType == E_MediaType.Photo)
    {
      this._slideShowCoroutine = StartCoroutine(this.IE_SlideShow(!this.SlideShow));
    }
    else
    {
      GameManager.Instance.mediaPlayer.HandleSlideshowPlayback();
    }
    };
    // Returns from a city to the destination list. SetQuery resets _currentPage to 0 inside
    // SetItemsList, so the saved page is restored only after it and before the gallery is built.
    this._backTopLabel.OnClick = delegate()
    {
      this.SetQuery(E_QueryType.AllDestinations);
    this.EnableTopMenu(true);
    this.SetTopLabel();
    this._currentPage = this._savedDestinationPage;
    StartCoroutine(this.IE_CreateGalleryForMediaType(this._parsedDataForCurrentGallery));
    };
    // SetQuery has to run before SetTopLabel, because the label shown depends on the new eQuery.
    this._menuBestOf.OnClick = delegate()
    {
      this._savedDestinationPage = 0;
    this.SelectLeftMenu(this._menuBestOf);
    this.EnableTopMenu(true);
    this.SetQuery(E_QueryType.BestOf);
    this.SetTopLabel();
    StartCoroutine(this.IE_CreateGalleryForMediaType(this._parsedDataForCurrentGallery));
    };
    this._menuDestinations.OnClick = delegate()
    {
      this._savedDestinationPage = 0;
    this.SelectLeftMenu(this._menuDestinations);
    this.EnableTopMenu(true);
    this.SetQuery(E_QueryType.AllDestinations);
    this.SetTopLabel();
    StartCoroutine(this.IE_CreateGalleryForMediaType(this._parsedDataForCurrentGallery));
    };
    // Favourites always show every continent, and the continent icons are disabled. SetItemsList
    // has no branch for this query and leaves the old _all360MediaData in place, so the list is
    // then replaced from favouritesMap and filtered again here.
    this._menuFavourites.OnClick = delegate()
    {
      this._savedDestinationPage = 0;
    this.SelectLeftMenu(this._menuFavourites);
    this.SetQuery(E_QueryType.Favourites);
    this.SetTopLabel();
    this.SelectTopMenu(this._menuAll);
    this.SetContinent(E_Continent.All);
    this.EnableTopMenu(false);
    this._all360MediaData = this.GetFavouritesList();

    this.GetMediaListForType(this.eCurrentGallery, this._parsedDataForCurrentGallery, this._all360MediaData);
    StartCoroutine(this.IE_CreateGalleryForMediaType(this._parsedDataForCurrentGallery));
    };
    // Same steps as favourites, with the source list built from downloadsMap instead.
    this._menuDownloads.OnClick = delegate()
    {
      this._savedDestinationPage = 0;
    this.SelectLeftMenu(this._menuDownloads);
    this.SetQuery(E_QueryType.Downloads);
    this.SetTopLabel();
    this.SelectTopMenu(this._menuAll);
    this.SetContinent(E_Continent.All);
    this.EnableTopMenu(false);
    this._all360MediaData = this.GetDownloadsList();

    this.GetMediaListForType(this.eCurrentGallery, this._parsedDataForCurrentGallery, this._all360MediaData);
    StartCoroutine(this.IE_CreateGalleryForMediaType(this._parsedDataForCurrentGallery));
    };
    // Buttons are cleared first so HandleGalleryButtons sees every slot as changed and fetches new
    // thumbnails. Only the type filter is reapplied; _all360MediaData stays as it was.
    this._menuVideo.OnClick = delegate()
    {
      foreach(GalleryInteractiveButton button in galleryButtons)
    {
      button.Init(null);
    }

    this._savedDestinationPage = 0;
    this._currentPage = 0;
    this.eCurrentGallery = E_MediaType.Video;
    this.SetGalleryType(this.eCurrentGallery);
    this.GetMediaListForType(this.eCurrentGallery, this._parsedDataForCurrentGallery, this._all360MediaData);
    StartCoroutine(this.IE_CreateGalleryForMediaType(this._parsedDataForCurrentGallery));
    };
    // Photo counterpart of the video handler: clears the buttons, resets both pages and filters
    // the same source list again.
    this._menuPhoto.OnClick = delegate()
    {
      foreach(GalleryInteractiveButton button in galleryButtons)
    {
      button.Init(null);
    }

    this._savedDestinationPage = 0;
    this._currentPage = 0;
    this.eCurrentGallery = E_MediaType.Photo;
    this.SetGalleryType(this.eCurrentGallery);
    this.GetMediaListForType(this.eCurrentGallery, this._parsedDataForCurrentGallery, this._all360MediaData);
    StartCoroutine(this.IE_CreateGalleryForMediaType(this._parsedDataForCurrentGallery));
    };
    // The arrow is unselected before paging so it does not stay highlighted.
    this._leftArrow.OnClick = delegate()
    {
      this._leftArrow.UnSelect();
    this.SwipeLeft();
    };
    this._rightArrow.OnClick = delegate()
    {
      this._rightArrow.UnSelect();
    this.SwipeRight();
    };
    // Pre-decrement and wrap: on page 0 of 3, Helpers.mod gets -1 and 3. The history strip is then
    // rebuilt with its hide and show animation.
    this._leftHistoryArrow.OnClick = delegate()
    {
      this._leftHistoryArrow.UnSelect();
    this._currentHistoryPage = Helpers.mod(--_currentHistoryPage, this.TotalHistoryPages);
    StartCoroutine(this.IE_CreateHistory(_historyData));
    };
    this._rightHistoryArrow.OnClick = delegate()
    {
      this._rightHistoryArrow.UnSelect();
    this._currentHistoryPage = Helpers.mod(++_currentHistoryPage, this.TotalHistoryPages);
    StartCoroutine(this.IE_CreateHistory(_historyData));
    };
    // SetContinent rebuilds the list through SetItemsList, which also sends the gallery back to
    // page 0.
    this._menuAll.OnClick = delegate()
    {
      this.SelectTopMenu(this._menuAll);
    this.SetContinent(E_Continent.All);
    StartCoroutine(this.IE_CreateGalleryForMediaType(this._parsedDataForCurrentGallery));
    };
    this._menuEurope.OnClick = delegate()
    {
      this.SelectTopMenu(this._menuEurope);
    this.SetContinent(E_Continent.Europe);
    StartCoroutine(this.IE_CreateGalleryForMediaType(this._parsedDataForCurrentGallery));
    };
    this._menuAmerica.OnClick = delegate()
    {
      this.SelectTopMenu(this._menuAmerica);
    this.SetContinent(E_Continent.America);
    StartCoroutine(this.IE_CreateGalleryForMediaType(this._parsedDataForCurrentGallery));
    };
    this._menuAsia.OnClick = delegate()
    {
      this.SelectTopMenu(this._menuAsia);
    this.SetContinent(E_Continent.Asia);
    StartCoroutine(this.IE_CreateGalleryForMediaType(this._parsedDataForCurrentGallery));
    };
    this._menuAutralia.OnClick = delegate()
    {
      this.SelectTopMenu(this._menuAutralia);
    this.SetContinent(E_Continent.Australia);
    StartCoroutine(this.IE_CreateGalleryForMediaType(this._parsedDataForCurrentGallery));
    };
    this._menuAfrica.OnClick = delegate()
    {
      this.SelectTopMenu(this._menuAfrica);
    this.SetContinent(E_Continent.Africa);
    StartCoroutine(this.IE_CreateGalleryForMediaType(this._parsedDataForCurrentGallery));
    };
    // When the media player reports that media is displayed, the full-screen controls are shown
    // with the current title.
    MediaPlayer.OnMediaDisplayed += OnMediaDisplayedHandler;
    #endregion
  }

  private void Start()
  {
    #region EVENT HANDLERS
    // The DB_Manager parse events are subscribed in Start, after Awake has set eQuery, so the
    // handlers know which query is active when data arrives.
    DB_Manager.OnBestOfParsed += this.OnBestOfParsed;
    DB_Manager.OnDestinationsParsed += this.OnDestinationsParsed;
    GalleryInteractiveButton.OnVideoDetailRequested += this.OnVideoDetailHandler;
    GalleryInteractiveButton.OnShowMedia += this.OnShowMediaHandler;
    #endregion

    #region LOAD FAVOURITES LIST
    // favData starts as an empty list, so when deserialising fails the loop below adds nothing.
    BinaryFormatter formatter = new BinaryFormatter();
    string path = System.IO.Path.Combine(Application.persistentDataPath, AppSettings.k_FavDataPath);
    if(File.Exists(path))
    {
      DB_SavedMediaData favData = new DB_SavedMediaData();
      favData.savedList = new List<DB_SavedData>();
      // The file is opened read-only and closed after the try block, whether or not deserialising
      // succeeded.
      FileStream file = File.Open(path, FileMode.Open, FileAccess.Read);
      try
      {
        favData = (DB_SavedMediaData)formatter.Deserialize(file);
      }
      catch(Exception e)
      {
        // A corrupt file or one of another format counts as an empty list.
        Debug.LogError("Scene Manager -> Cannot read " + path + ": " + e.Message);
      }
      file.Close();

      Debug.Log("Scene Manager -> Favorited list exists");

      foreach(DB_SavedData data in favData.savedList)
      {
        // Each saved record is rebuilt into a DB_Poi and a DB_MediaData. A repeated guid
        // overwrites the earlier entry.
        DB_Poi poi = new DB_Poi(data.id_poi, data.name_poi, data.name_suffix_poi, data.city_poi, data.continent_poi, data.bestOf_poi);
        DB_MediaData md = new DB_MediaData(data.mt, data.url, data.urlTemplate, data.title, data.guid, poi);
        this.favouritesMap[md.guid] = md;
        Debug.Log("Scene Manager -> Favorite: = " + md.title);
      }
    }
    else
    {
      Debug.Log("No Favourites.");
    }
    #endregion

    #region LOAD DOWNLOADS LIST
    path = System.IO.Path.Combine(Application.persistentDataPath, AppSettings.k_DownloadsDataPath);
    if(File.Exists(path))
    {
      // Same steps as the favourites load, except that each entry is kept only if its media file
      // is still on disk.
      DB_SavedMediaData dwData = new DB_SavedMediaData();
      dwData.savedList = new List<DB_SavedData>();
      FileStream file = File.Open(path, FileMode.Open, FileAccess.Read);
      try
      {
        dwData = (DB_SavedMediaData)formatter.Deserialize(file);
      }
      catch(Exception e)
      {
        // A corrupt file or one of another format counts as an empty list.
        Debug.LogError("Scene Manager -> Cannot read " + path + ": " + e.Message);
      }
      file.Close();

      Debug.Log("Scene Manager -> Downloads list exists");

      foreach(DB_SavedData data in dwData.savedList)
      {
        DB_Poi poi = new DB_Poi(data.id_poi, data.name_poi, data.name_suffix_poi, data.city_poi, data.continent_poi, data.bestOf_poi);
        DB_MediaData md = new DB_MediaData(data.mt, data.url, data.urlTemplate, data.title, data.guid, poi);
        // Downloads keep their saved thumbnail, while SaveFavourites writes favourites without
        // one.
        md.thumbData = data.thumbData;

        // Photos are stored under their urlTemplate and videos under their url. An entry with
        // neither is skipped.
        string videoUrl = md.url;
        if(md.mediaType == E_MediaType.Photo)
          videoUrl = md.urlTemplate;
        if(string.IsNullOrEmpty(videoUrl))
          continue;

        // The local name is the last segment of the URL path; a URL ending in /media/clip.mp4 maps
        // to clip.mp4 in persistentDataPath. Entries whose file has gone are dropped here, and the
        // next SaveDownloads leaves them out.
        Uri uri = new Uri(videoUrl);
        string filename = Path.GetFileName(uri.LocalPath);       

        string filePath = System.IO.Path.Combine(Application.persistentDataPath, filename);
        if(!File.Exists(filePath))
          continue;

        // Restored entries count as finished and have no request, so MarkAsDownload treats a
        // second press as deleting the file.
        DB_DownloadData dwd = new DB_DownloadData(md);
        dwd.finished = true;
        this.downloadsMap[md.guid] = dwd;
        Debug.Log("Scene Manager -> Download: = " + md.title);
      }
    }
    else
    {
      Debug.Log("No Downloads.");
    }
    #endregion
    // The intro fade runs after both lists are loaded, so the first build of the menus can already
    // show favourite and download states.
    StartCoroutine(this.IE_FirstLaunch());
  }

  /// <summary>
  /// Removes every static subscription made in Awake and Start, so the events do not keep calling
  /// into this object.
  /// </summary>
  private void OnDisable()
  {
    DB_Manager.OnBestOfParsed -= this.OnBestOfParsed;
    DB_Manager.OnDestinationsParsed -= this.OnDestinationsParsed;
    GalleryInteractiveButton.OnVideoDetailRequested -= this.OnVideoDetailHandler;
    GalleryInteractiveButton.OnShowMedia -= this.OnShowMediaHandler;
    GalleryInteractiveButton.OnGIBClick -= this.OnGalleryInteractiveButtonClickHandler;
    GalleryInteractiveButton.OnGIBOver -= OnGalleryInteractiveButtonOverHandler;

    MediaPlayer.OnMediaDisplayed -= OnMediaDisplayedHandler;
  }


  /// <summary>
  /// Polls the connection every frame and acts only when it changes. The message, paging arrows and
  /// gallery buttons all depend on it, and full screen is left through the back button's delegate.
  /// </summary>
  private void Update()
  {
    if(GameManager.Instance.db_manager.IsInternet() != _oldInternet)
    {
      _oldInternet = GameManager.Instance.db_manager.IsInternet();

      SetMessageText();
      HandleGalleryPaging(TotalGalleryPages);
      HandleGalleryButtons();
      if(this.SceneState == E_SceneState.FullScreen)
      {
        _backButton.OnClick();
      }
    }
  }

  /// <summary>
  /// Running requests are aborted. The progress handler is removed only when the request's
  /// OnProgress delegate equals it, which holds when it is the only subscriber.
  /// </summary>
  private void OnDestroy()
  {
    foreach(KeyValuePair<string, DB_DownloadData> download in this.downloadsMap)
    {
      if(download.Value.request != null)
      {
        if(download.Value.request.State == HTTPRequestStates.Processing)
        {
          download.Value.request.Abort();
        }
        if(download.Value.request.OnProgress == OnDownloadProgressHandlerVideo)
        {
          download.Value.request.OnProgress -= OnDownloadProgressHandlerVideo;
        }
      }
    }

    // Both lists are written as the object goes away. Entries whose download did not finish are
    // left out by SaveDownloads.
    SaveFavourites();
    SaveDownloads();
  }
  #endregion

  #region SCENE MANAGER
  /// <summary>
  /// Enables or disables the continent icons. _menuAll is left as it is, so All stays usable in the
  /// favourites and downloads views.
  /// </summary>
  private void EnableTopMenu(bool bEnable)
  {
    _menuAmerica.enabled = bEnable;
    _menuAsia.enabled = bEnable;
    _menuAutralia.enabled = bEnable;
    _menuEurope.enabled = bEnable;
    _menuAfrica.enabled = bEnable;
  }

  /// <summary>
  /// Writes the whole favourites map as DB_SavedData records, with thumbData cleared so thumbnails
  /// are not stored. It is called after each change and from OnDestroy.
  /// </summary>
  public void SaveFavourites()
  {
    BinaryFormatter formatter = new BinaryFormatter();
    string path = System.IO.Path.Combine(Application.persistentDataPath, AppSettings.k_FavDataPath);

    DB_SavedMediaData favData = new DB_SavedMediaData();
    favData.savedList = new List<DB_SavedData>();

    foreach(KeyValuePair<string, DB_MediaData> md in this.favouritesMap)
    {
      DB_SavedData sd = new DB_SavedData(md.Value);
      sd.thumbData = null;
      favData.savedList.Add(sd);
    }

    Debug.Log("Scene Manager -> Saving fav list to file...");
    // An existing file is opened with FileMode.Open; a missing one is created with
    // FileMode.Create.
    if(File.Exists(path))
    {
      Debug.Log("Scene Manager -> File exists.");
      FileStream file = File.Open(path, FileMode.Open);
      formatter.Serialize(file, favData);
      file.Close();
    }
    else
    {
      Debug.Log("Scene Manager -> Creating new favorite file");
      FileStream file = File.Open(path, FileMode.Create);
      formatter.Serialize(file, favData);
      file.Close();
    }
  }

  /// <summary>
  /// Writes only finished downloads, with their thumbnails. Entries still downloading are left out.
  /// </summary>
  public void SaveDownloads()
  {
    BinaryFormatter formatter = new BinaryFormatter();
    string path = System.IO.Path.Combine(Application.persistentDataPath, AppSettings.k_DownloadsDataPath);

    DB_SavedMediaData dwData = new DB_SavedMediaData();
    dwData.savedList = new List<DB_SavedData>();

    foreach(KeyValuePair<string, DB_DownloadData> data in this.downloadsMap)
    {
      if(!data.Value.finished)
        continue;
      DB_SavedData sd = new DB_SavedData(data.Value.media);
      dwData.savedList.Add(sd);
    }

    Debug.Log("Scene Manager -> Saving downloads list to file...");
    if(File.Exists(path))
    {
      Debug.Log("Scene Manager -> File exists.");
      FileStream file = File.Open(path, FileMode.Open);
      formatter.Serialize(file, dwData);
      file.Close();
    }
    else
    {
      Debug.Log("Scene Manager -> Creating new downloads file");
      FileStream file = File.Open(path, FileMode.Create);
      formatter.Serialize(file, dwData);
      file.Close();
    }
  }

  /// <summary>
  /// Returns a new list on each call, in the order the map enumerates, so callers can keep it as
  /// _all360MediaData without affecting the map.
  /// </summary>
  private List<DB_MediaData> GetFavouritesList()
  {
    List<DB_MediaData> ret = new List<DB_MediaData>();

    foreach(var item in this.favouritesMap)
    {
      ret.Add(item.Value);
    }
    return ret;
  }

  /// <summary>
  /// Includes entries still downloading, because it reads every map entry and not only finished
  /// ones.
  /// </summary>
  private List<DB_MediaData> GetDownloadsList()
  {
    List<DB_MediaData> ret = new List<DB_MediaData>();

    foreach(var item in this.downloadsMap)
    {
      ret.Add(item.Value.media);
    }
    return ret;
  }

  /// <summary>
  /// Toggles the favourite state of md by guid and saves at once. Nothing happens while offline or
  /// when md is null.
  /// </summary>
  public void MarkAsFavorite(DB_MediaData md)
  {
    if(!GameManager.Instance.db_manager.IsInternet())
      return;

    if(md == null)
    {
      Debug.LogError("Scene Manager -> Error: No or wrong data assigned!");
      return;
    }

    DB_MediaData mda = null;
    if(this.favouritesMap.TryGetValue(md.guid, out mda) && mda != null)
    {
      this.favouritesMap.Remove(md.guid);
      SaveFavourites();

      if(CyradexSceneManager.OnMarkedAsFavorite != null)
        CyradexSceneManager.OnMarkedAsFavorite();
      Debug.Log("Scene Manager -> Item was REMOVED from favorites");
    }
    else
    {
      this.favouritesMap[md.guid] = md;
      SaveFavourites();

      if(CyradexSceneManager.OnMarkedAsFavorite != null)
        CyradexSceneManager.OnMarkedAsFavorite();

      Debug.Log("Scene Manager -> Item was ADDED to favorites");
    }
  }

  /// <summary>
  /// First press starts a download. Pressing again during a download aborts it, and the Aborted
  /// branch of DownloadMovieCallback then deletes the partial file and removes the entry. Pressing
  /// on a finished entry deletes the local file and removes the entry.
  /// </summary>
  public void MarkAsDownload(DB_MediaData md)
  {
    if(md == null)
    {
      Debug.LogError("Scene Manager -> Error: No or wrong data assigned!");
      return;
    }

    DB_DownloadData dwd = null;
    if(this.downloadsMap.TryGetValue(md.guid, out dwd) && dwd != null)
    {
      if(dwd.request != null)
      {
        if(dwd.request.State == HTTPRequestStates.Processing)
        {
          dwd.request.Abort();
        }
      }
      else if(dwd.finished)
      {
        // The file name is rebuilt the same way Start does it: urlTemplate for photos, url for
        // videos, last path segment.
        string fileUrl = md.mediaType == E_MediaType.Photo ? md.urlTemplate : md.url;
        File.Delete(Path.Combine(Application.persistentDataPath, Path.GetFileName(new Uri(fileUrl).LocalPath)));
        this.downloadsMap.Remove(md.guid);
      }
      Debug.Log("Scene Manager -> Item was REMOVED from downloads");
    }
    else
    {
      // A new entry goes into the map before the download starts, so progress callbacks can find
      // it through GetGalleryDownloadButton.
      dwd = new DB_DownloadData(md);
      this.downloadsMap[md.guid] = dwd;
      this.DownloadMovie(dwd);

      Debug.Log("Scene Manager -> Item was ADDED to downloads");
    }
  }

  /// <summary>
  /// Returns the first gallery button currently showing this guid, or null when it is on another
  /// page or not shown at all.
  /// </summary>
  private GalleryInteractiveButton GetGalleryDownloadButton(string strGuid)
  {
    foreach(GalleryInteractiveButton button in this.galleryButtons)
    {
      if(button.MediaData == null)
        continue;

      if(button.MediaData.guid.Equals(strGuid))
      {
        return button;
      }
    }
    return null;
  }

  /// <summary>
  /// Matches by request reference through downloadsMap, because progress callbacks only carry the
  /// request.
  /// </summary>
  private GalleryInteractiveButton GetGalleryDownloadButton(HTTPRequest request)
  {
    foreach(GalleryInteractiveButton button in this.galleryButtons)
    {
      if(button.MediaData == null)
        continue;

      DB_DownloadData dw = null;
      if(this.downloadsMap.TryGetValue(button.MediaData.guid, out dw) && dw != null)
      {
        if(dw.request != null && dw.request == request)
        return button;
      }
    }
    return null;
  }

  /// <summary>
  /// History counterpart of the guid lookup; the same media can show in the gallery and in the
  /// history at once.
  /// </summary>
  private GalleryInteractiveButton GetHistoryDownloadButton(string strGuid)
  {
    foreach(GalleryInteractiveButton button in this.historyButtons)
    {
      if(button.MediaData == null)
        continue;

      if(button.MediaData.guid.Equals(strGuid))
      {
        return button;
      }
    }
    return null;
  }

  private GalleryInteractiveButton GetHistoryDownloadButton(HTTPRequest request)
  {
    foreach(GalleryInteractiveButton button in this.historyButtons)
    {
      if(button.MediaData == null)
        continue;

      DB_DownloadData dw = null;
      if(this.downloadsMap.TryGetValue(button.MediaData.guid, out dw) && dw != null)
      {
        if(dw.request != null && dw.request == request)
          return button;
      }
    }
    return null;
  }

  /// <summary>
  /// The request callback for DownloadMovie. Time-outs, errors, aborts and non-success responses
  /// all end the same way: the matching gallery and history buttons show a message, the stream is
  /// closed, the partial file is deleted and the map entry is removed.
  /// </summary>
  private void DownloadMovieCallback(DB_DownloadData download, HTTPResponse resp, string filename, string path)
  {
    switch(download.request.State)
    {
      case HTTPRequestStates.ConnectionTimedOut:
      case HTTPRequestStates.TimedOut:
        {
          GalleryInteractiveButton gallBtn = GetGalleryDownloadButton(download.media.guid);
          if(gallBtn != null)
          {
            gallBtn.statusPanel.Show(AppSettings.k_Err_ConTimeOut);
            gallBtn.percentageLabel.text = string.Empty;
          }
          GalleryInteractiveButton histBtn = GetHistoryDownloadButton(download.media.guid);
          if(histBtn != null)
          {
            histBtn.statusPanel.Show(AppSettings.k_Err_ConTimeOut);
            histBtn.percentageLabel.text = string.Empty;
          }

          download.file.Close();
          File.Delete(path);
          downloadsMap.Remove(download.media.guid);
          Debug.LogWarning("Media Player -> Connection time out");
          break;
        }
      case HTTPRequestStates.Error:
        {
          GalleryInteractiveButton gallBtn = GetGalleryDownloadButton(download.media.guid);
          if(gallBtn != null)
          {
            gallBtn.statusPanel.Show(AppSettings.k_Err_NoInternet);
            gallBtn.percentageLabel.text = string.Empty;
          }
          GalleryInteractiveButton histBtn = GetHistoryDownloadButton(download.media.guid);
          if(histBtn != null)
          {
            histBtn.statusPanel.Show(AppSettings.k_Err_NoInternet);
            histBtn.percentageLabel.text = string.Empty;
          }

          download.file.Close();
          File.Delete(path);
          downloadsMap.Remove(download.media.guid);
          break;
        }
      case HTTPRequestStates.Aborted:
        {
          GalleryInteractiveButton gallBtn = GetGalleryDownloadButton(download.media.guid);
          if(gallBtn != null)
          {
            gallBtn.statusPanel.Show(AppSettings.k_Err_UserAbort);
            gallBtn.percentageLabel.text = string.Empty;
          }
          GalleryInteractiveButton histBtn = GetHistoryDownloadButton(download.media.guid);
          if(histBtn != null)
          {
            histBtn.statusPanel.Show(AppSettings.k_Err_UserAbort);
            histBtn.percentageLabel.text = string.Empty;
          }

          download.file.Close();
          File.Delete(path);
          downloadsMap.Remove(download.media.guid);
          break;
        }
      // With streaming on, BestHTTP can call this repeatedly as fragments arrive, so this branch
      // appends each batch to the open file.
      default:
        if(!resp.IsSuccess)
        {
          // An error status such as 404: its body is no media file.
          GalleryInteractiveButton gallBtn = GetGalleryDownloadButton(download.media.guid);
          if(gallBtn != null)
          {
            gallBtn.statusPanel.Show(AppSettings.k_Err_DownloadMovie);
            gallBtn.percentageLabel.text = string.Empty;
          }
          GalleryInteractiveButton histBtn = GetHistoryDownloadButton(download.media.guid);
          if(histBtn != null)
          {
            histBtn.statusPanel.Show(AppSettings.k_Err_DownloadMovie);
            histBtn.percentageLabel.text = string.Empty;
          }

          download.file.Close();
          File.Delete(path);
          downloadsMap.Remove(download.media.guid);
          break;
        }
        var fragments = resp.GetStreamedFragments();
        if(fragments != null)
        {
          // Write to file
          foreach(var fragment in fragments)
            download.file.Write(fragment, 0, fragment.Length);
        }

        // Only the last call closes the file, clears the request so the entry counts as stored,
        // saves the list and refreshes the download icons.
        if(resp.IsStreamingFinished)
        {
          download.file.Close();
          download.request = null;
          download.finished = true;

          this.SaveDownloads();

          VRLogger.Log(string.Format("{0} saved to {1}", filename, path), true);

          GalleryInteractiveButton gallBtn = GetGalleryDownloadButton(download.media.guid);
          if(gallBtn != null)
          {
            gallBtn.statusPanel.Show("Saved successfully.");
            gallBtn.percentageLabel.text = string.Empty;
            gallBtn.UpdateDownload();
          }
          GalleryInteractiveButton histBtn = GetHistoryDownloadButton(download.media.guid);
          if(histBtn != null)
          {
            histBtn.statusPanel.Show("Saved successfully.");
            histBtn.percentageLabel.text = string.Empty;
            histBtn.UpdateDownload();
          }
        }
        break;
    }
  }

  /// <summary>
  /// Resolves the real URL, opens the target file and starts a streamed request whose callback is
  /// DownloadMovieCallback. It returns before anything is written.
  /// </summary>
  public void DownloadMovie(DB_DownloadData download)
  {
    string videoUrl = download.media.url;
    if(download.media.mediaType == E_MediaType.Photo)
    {
      videoUrl = download.media.urlTemplate;
      // Photo templates get {size} replaced by
      // GameManager.Instance.appSettings.k_MediaImageDimensions; videos go through
      // db_manager.GetVideoUrl.
      if(videoUrl != null)
        videoUrl = videoUrl.Replace("{size}", GameManager.Instance.appSettings.k_MediaImageDimensions);
    }
    else
    {
      videoUrl = GameManager.Instance.db_manager.GetVideoUrl(videoUrl);
    }
    // When no URL comes out, no file is opened and no request is sent.
    if(string.IsNullOrEmpty(videoUrl))
      return;

    Uri uri = new Uri(videoUrl);
    string filename = Path.GetFileName(uri.LocalPath);

    if(download.request != null && download.request.State == HTTPRequestStates.Processing)
      download.request.Abort();

    string path = System.IO.Path.Combine(Application.persistentDataPath, filename);
    // FileMode.Create truncates any earlier file of the same name.
    download.file = new FileStream(path, FileMode.Create);

    // The lambda captures download, filename and path, so each request writes to its own stream
    // and deletes its own file on failure.
    download.request = new HTTPRequest(new Uri(videoUrl), (req, resp) => DownloadMovieCallback(download, resp, filename, path));
    download.request.Priority = -1;
    download.request.UseStreaming = true;
    // Fragments of 1 * 1024 * 1024 = 1,048,576 bytes; caching is disabled because the data goes
    // straight to the file.
    download.request.StreamFragmentSize = 1 * 1024 * 1024;
    download.request.DisableCache = true;
    download.request.OnProgress += OnDownloadProgressHandlerVideo;
    download.request.Send();
  }

  /// <summary>
  /// Shows the integer percentage on any visible button for this request, and returns early when
  /// none is on screen.
  /// </summary>
  private void OnDownloadProgressHandlerVideo(HTTPRequest originalRequest, int downloaded, int downloadLength)
  {
    GalleryInteractiveButton gallBtn = GetGalleryDownloadButton(originalRequest);
    GalleryInteractiveButton histBtn = GetHistoryDownloadButton(originalRequest);
    if(gallBtn == null && histBtn == null)
      return;

    // For example, 5,242,880 of 20,971,520 bytes gives 25.00, and the label reads "25 % ". At 100
    // the label is cleared.
    float progressPercent = ((float)downloaded / downloadLength) * 100;
    VRLogger.Log("Downloaded Video: " + progressPercent.ToString("F2") + "%", true, true);

    string percentage = string.Empty;
    if(!Mathf.Approximately(100f, progressPercent))
      percentage = Mathf.FloorToInt(progressPercent) + " % ";
    if(gallBtn != null)
      gallBtn.percentageLabel.text = percentage;
    if(histBtn != null)
      histBtn.percentageLabel.text = percentage;
  }

  /// <summary>
  /// True only for a non-null favourites entry under md's guid; a null md gives false.
  /// </summary>
  public bool CheckIfFavorited(DB_MediaData md)
  {
    if(md == null)
    {
      return false;
    }

    DB_MediaData mda = null;
    if(this.favouritesMap.TryGetValue(md.guid, out mda) && mda != null)
    {
      return true;
    }
    return false;
  }

  /// <summary>
  /// An entry that is still downloading returns false; only finished entries count.
  /// </summary>
  public bool CheckIfDownloaded(DB_MediaData md)
  {
    if(md == null)
    {
      return false;
    }

    DB_DownloadData dwd = null;
    if(this.downloadsMap.TryGetValue(md.guid, out dwd) && dwd != null)
    {
      if(dwd.finished)
        return true;
    }
    return false;
  }

  /// <summary>
  /// Moves md to the newest end of the history. Any older entry with the same guid is removed
  /// first, so each guid appears once.
  /// </summary>
  public void AddToHistory(DB_MediaData md)
  {
    if(md == null)
      return;

    foreach(DB_MediaData item in this._historyData)
    {
      if(item.guid == md.guid)
      {
        this._historyData.Remove(item);
        // Leaving the loop right after Remove is required, because continuing a foreach over a
        // list that was just changed throws InvalidOperationException.
        break;
      }
    }
    this._historyData.Add(md);
    Debug.Log("AddToHistory -> Item added: " + md.guid);

    // The current history page is kept, so the strip refreshes in place without animation.
    this.HandleHistoryButtons();
    this.UpdatePagingLabel(this._pagingHistoryLabel, this.TotalHistoryPages, this._currentHistoryPage);
  }

  /// <summary>
  /// Hovering one button hides the play, favourite, info and download icons on every other gallery
  /// and history button.
  /// </summary>
  private void OnGalleryInteractiveButtonOverHandler(GalleryInteractiveButton obj)
  {
    foreach(GalleryInteractiveButton button in galleryButtons)
    {
      if(button != obj)
        button.HidePlayFavInfoDownload();
    }
    foreach(GalleryInteractiveButton button in historyButtons)
    {
      if(button != obj)
        button.HidePlayFavInfoDownload();
    }
  }

  /// <summary>
  /// In the destination list, a gallery click drills into that city instead of selecting media.
  /// History clicks, and clicks in any other view, select media.
  /// </summary>
  private void OnGalleryInteractiveButtonClickHandler(DB_MediaData md, GalleryInteractiveButton btn)
  {
    if(this.eQuery == E_QueryType.AllDestinations && btn.isGalleryButton)
    {
      if(md == null)
        return;

      // The page is saved before SetQuery, because SetItemsList resets _currentPage to 0.
      this._savedDestinationPage = this._currentPage;
      this.mdCity = md;
      this._textTopLabel.text = md.title;
      this.SetQuery(E_QueryType.AllDestinationsCity);
      this.SetTopLabel();
      StartCoroutine(this.IE_CreateGalleryForMediaType(this._parsedDataForCurrentGallery));
    }
    else
    {
      // The index is found by reference, and the last match wins. It stays -1 when md is not in
      // the filtered gallery, and CurrentMediaData is set even when md is null.
      this._indexGallery = -1;
      this.CurrentMediaData = md;
      if(md == null || this._parsedDataForCurrentGallery == null)
        return;

      for(int i = 0; i < this._parsedDataForCurrentGallery.Count; i++)
      {
        if(md == this._parsedDataForCurrentGallery[i])
          this._indexGallery = i;
      }
    }
  }

  /// <summary>
  /// The history is updated before the full-screen coroutine starts, so the history strip already
  /// shows md.
  /// </summary>
  private void OnShowMediaHandler(DB_MediaData md)
  {
    this.AddToHistory(md);
    StartCoroutine(IE_GoFullScreen(md));
  }

  /// <summary>
  /// Adds md after a delay of one second by default, used when the detail view closes.
  /// </summary>
  private IEnumerator IE_AddToHistory(DB_MediaData md, float delay = 1.0f)
  {
    yield return new WaitForSeconds(delay);
    this.AddToHistory(md);
  }

  /// <summary>
  /// Opening the detail view asks for the place's description once, guarded by descSet, and hides
  /// only image-style buttons. Closing shows them again and adds the media to the history.
  /// </summary>
  private void OnVideoDetailHandler(bool showDetail)
  {
    if(showDetail && this.CurrentMediaData != null && this.CurrentMediaData.poi != null && !this.CurrentMediaData.poi.descSet)
      GameManager.Instance.db_manager.GetDetailFromPoi(this.CurrentMediaData.poi);
    this.ShowAllThumbsAndMenu(!showDetail, true);
    if(!showDetail)
      StartCoroutine(this.IE_AddToHistory(this.CurrentMediaData));
  }

  /// <summary>
  /// The lists are always stored, but the gallery is rebuilt only when best of is the active query.
  /// It is rebuilt without the hide and show animation.
  /// </summary>
  private void OnBestOfParsed(List<DB_MediaData> bestOfMediaData, List<DB_MediaData> bestOfMediaDataEurope, List<DB_MediaData> bestOfMediaDataAmerica, List<DB_MediaData> bestOfMediaDataAsia, List<DB_MediaData> bestOfMediaDataAustralia, List<DB_MediaData> bestOfMediaDataAfrica)
  {
    this._bestOfMediaData = bestOfMediaData;
    this._bestOfMediaDataEurope = bestOfMediaDataEurope;
    this._bestOfMediaDataAmerica = bestOfMediaDataAmerica;
    this._bestOfMediaDataAsia = bestOfMediaDataAsia;
    this._bestOfMediaDataAustralia = bestOfMediaDataAustralia;
    this._bestOfMediaDataAfrica = bestOfMediaDataAfrica;

    if(this.eQuery != E_QueryType.BestOf)
      return;

    this.SetItemsList();
    StartCoroutine(this.IE_CreateGalleryForMediaType(this._parsedDataForCurrentGallery, false));
  }

  /// <summary>
  /// The lists are always stored; the gallery is rebuilt only for the plain destination list and
  /// not for a city view.
  /// </summary>
  private void OnDestinationsParsed(List<DB_MediaData> destMediaData, List<DB_MediaData> destMediaDataEurope, List<DB_MediaData> destMediaDataAmerica, List<DB_MediaData> destMediaDataAsia, List<DB_MediaData> destMediaDataAustralia, List<DB_MediaData> destMediaDataAfrica, Dictionary<string, List<DB_MediaData>> dest360Map)
  {
    this._destMediaData = destMediaData;
    this._destMediaDataEurope = destMediaDataEurope;
    this._destMediaDataAmerica = destMediaDataAmerica;
    this._destMediaDataAsia = destMediaDataAsia;
    this._destMediaDataAustralia = destMediaDataAustralia;
    this._destMediaDataAfrica = destMediaDataAfrica;
    this._dest360Map = dest360Map;

    if(this.eQuery != E_QueryType.AllDestinations)
      return;

    this.SetItemsList();
    StartCoroutine(this.IE_CreateGalleryForMediaType(this._parsedDataForCurrentGallery, false));
  }

  /// <summary>
  /// CurrentMediaData must be set by the time the player reports a displayed item.
  /// </summary>
  private void OnMediaDisplayedHandler()
  {
    this.FullScreenNavigationHandler(this.CurrentMediaData.title, true);
  }

  /// <summary>
  /// Clears the target, then copies the items of type mt in source order. The two lists must be
  /// different instances, because clearing the target first would otherwise empty the source.
  /// </summary>
  private void GetMediaListForType(E_MediaType mt, List<DB_MediaData> _mediaForType, List<DB_MediaData> _allMedia)
  {
    _mediaForType.Clear();
    foreach(DB_MediaData dat in _allMedia)
    {
      if(mt == dat.mediaType)
        _mediaForType.Add(dat);
    }
  }
  #endregion

  #region THUMB HANDLING
  /// <summary>
  /// show=true brings back the menus, buttons and backgrounds; it is skipped entirely in full
  /// screen. show=false hides all of them. videoDetail limits the button animations to image-style
  /// buttons, which the detail view covers.
  /// </summary>
  private void ShowAllThumbsAndMenu(bool show, bool videoDetail)
  {
    if(show)
    {
      if(this.SceneState == E_SceneState.FullScreen)
        return;

      this._backgroundMenu.enabled = true;
      this._backgroundHistory.enabled = true;

      // Buttons are staggered by 0.1 s each. History buttons pass 0.75 as the third argument where
      // gallery buttons pass 1.
      if(videoDetail)
      {
        for(int i = 0; i < galleryButtons.Length; i++)
        {
          GalleryInteractiveButton btn = galleryButtons[i];
          if(btn.CurrentGalleryStyle == E_GalleryStyle.Image)
            btn.Show(0.1f * i, -1, 1f);
        }
        for(int i = 0; i < historyButtons.Length; i++)
        {
          GalleryInteractiveButton btn = historyButtons[i];
          if(btn.CurrentGalleryStyle == E_GalleryStyle.Image)
            btn.Show(0.1f * i, -1, 0.75f);
        }
      }
      else
      {
        for(int i = 0; i < galleryButtons.Length; i++)
        {
          GalleryInteractiveButton btn = galleryButtons[i];
          btn.Show(0.1f * i, -1, 1f);
        }
        for(int i = 0; i < historyButtons.Length; i++)
        {
          GalleryInteractiveButton btn = historyButtons[i];
          btn.Show(0.1f * i, -1, 0.75f);
        }
      }

      // The left menu icons appear 0.2 s apart, from 0 to 1 s.
      this._labelHistory.SetActive(true);
      this._menuBestOf.Show(0f, -1);
      this._menuDestinations.Show(0.2f, -1);
      this._menuFavourites.Show(0.4f, -1);
      this._menuDownloads.Show(0.6f, -1);
      this._menuVideo.Show(0.8f, -1);
      this._menuPhoto.Show(1f, -1);

      this._menuLogo.SetActive(true);

      // In a city view the back label takes the place of the continent icons, matching
      // SetTopLabel.
      if(this.eQuery == E_QueryType.AllDestinationsCity)
      {
        this._backTopLabel.Show(0f, -1);
        this._textTopLabel.enabled = true;
      }
      else
      {
        this._menuAll.Show(0f, -1);
        this._menuEurope.Show(0.2f, -1);
        this._menuAsia.Show(0.4f, -1);
        this._menuAutralia.Show(0.6f, -1);
        this._menuAfrica.Show(0.8f, -1);
        this._menuAmerica.Show(1f, -1);
      }

      // Selecting the stored active items again restores their highlight after they were hidden.
      if(this.ActiveLeftMenutItem != null)
        this.ActiveLeftMenutItem.Select();
      if(this.ActiveTopMenutItem != null)
        this.ActiveTopMenutItem.Select();

      // The paging arrows are reapplied from the page counts, because the hide branch always hides
      // them.
      this.HandleGalleryPaging(this.TotalGalleryPages);
      this.HandleHistoryPaging(this.TotalHistoryPages);

      this.SetGalleryType(this.eCurrentGallery);
    }
    else
    {
      if(videoDetail)
      {
        for(int i = 0; i < galleryButtons.Length; i++)
        {
          GalleryInteractiveButton btn = galleryButtons[i];
          if(btn.CurrentGalleryStyle == E_GalleryStyle.Image)
            btn.Hide(0.1f * i, -1);
        }
        for(int i = 0; i < historyButtons.Length; i++)
        {
          GalleryInteractiveButton btn = historyButtons[i];
          if(btn.CurrentGalleryStyle == E_GalleryStyle.Image)
            btn.Hide(0.1f * i, -1);
        }
      }
      else
      {
        for(int i = 0; i < galleryButtons.Length; i++)
        {
          GalleryInteractiveButton btn = galleryButtons[i];
          btn.Hide(0.1f * i, -1);
        }
        for(int i = 0; i < historyButtons.Length; i++)
        {
          GalleryInteractiveButton btn = historyButtons[i];
          btn.Hide(0.1f * i, -1);
        }
      }

      // The hide branch hides both the back label and the continent icons, whatever the query.
      this._labelHistory.SetActive(false);

      this._backTopLabel.Hide(0f, -1);
      this._textTopLabel.enabled = false;
      this._menuBestOf.Hide(0f, -1);
      this._menuDestinations.Hide(0.2f, -1);
      this._menuFavourites.Hide(0.4f, -1);
      this._menuDownloads.Hide(0.6f, -1);
      this._menuVideo.Hide(0.8f, -1);
      this._menuPhoto.Hide(1f, -1);

      this._menuLogo.SetActive(false);

      this._menuAll.Hide(0f, -1);
      this._menuEurope.Hide(0.2f, -1);
      this._menuAsia.Hide(0.4f, -1);
      this._menuAutralia.Hide(0.6f, -1);
      this._menuAfrica.Hide(0.8f, -1);
      this._menuAmerica.Hide(1f, -1);

      this._leftArrow.Hide(0.2f, -1);
      this._rightArrow.Hide(0.4f, -1);
      this._pagingLabel.enabled = false;

      this._leftHistoryArrow.Hide(0.2f, -1);
      this._rightHistoryArrow.Hide(0.4f, -1);
      this._pagingHistoryLabel.enabled = false;

      this._backgroundMenu.enabled = false;
      this._backgroundHistory.enabled = false;
    }
  }
  #endregion

  #region INTERFACE
  /// <summary>
  /// Converts the zero-based page to one-based text: page 0 of 3 reads "1 / 3".
  /// </summary>
  private void UpdatePagingLabel(Text text, int nTotalPages, int nCurrentPage)
  {
    text.text = string.Format("{0} / {1}", nCurrentPage + 1, nTotalPages);
  }

  /// <summary>
  /// Steps to another item in full screen. Any slideshow is stopped first, the index is wrapped,
  /// playback is stopped and its request aborted, and then the new item is displayed. The title
  /// arrives later through OnMediaDisplayedHandler.
  /// </summary>
  private void ShowMediaOnFullScreen(int index)
  {
    // Media opened from the history while the gallery is empty has nothing to step to.
    if(this._parsedDataForCurrentGallery.Count == 0)
      return;

    if(this.SlideShow)
      StartCoroutine(this.IE_SlideShow(!this.SlideShow));

    this.FullScreenNavigationHandler("", true);
    this._indexGallery = Helpers.mod(index, this._parsedDataForCurrentGallery.Count);
    this.CurrentMediaData = this._parsedDataForCurrentGallery[this._indexGallery];

    GameManager.Instance.mediaPlayer.StopVideoPlayback();
    GameManager.Instance.mediaPlayer.AbortRequest();

    this.AddToHistory(this.CurrentMediaData);

    if(this.CurrentMediaData.mediaType == E_MediaType.Photo)
      GameManager.Instance.mediaPlayer.DisplayImage(this._parsedDataForCurrentGallery[this._indexGallery].urlTemplate);
    else
      GameManager.Instance.mediaPlayer.DisplayVideo(this._parsedDataForCurrentGallery[this._indexGallery].url);
  }

  /// <summary>
  /// Shows or hides the five full-screen buttons 0.1 s apart: previous at 0, favourite at 0.1,
  /// slideshow at 0.2, next at 0.3 and back at 0.4. The title fade follows at 0.5 and the slideshow
  /// label at 0.6.
  /// </summary>
  private void FullScreenNavigationHandler(string s, bool show)
  {
    if(show)
    {
      int btnIdx = 0;
      float btnDelay = 0.1f;
      this._previousButton.Show(btnDelay * btnIdx++, -1);
      this._addToFavButton.Show(btnDelay * btnIdx++, -1);
      this._slideShowButton.Show(btnDelay * btnIdx++, -1);
      this._nextButton.Show(btnDelay * btnIdx++, -1);
      this._backButton.Show(btnDelay * btnIdx++, -1);

      this._fullScreenTitle.text = s;
      this._fullScreenTitle.DOFade_AH(1f, 0.5f, btnDelay * btnIdx++, Ease.OutExpo, null);
      this._slideShowButton.ShowLabel(btnDelay * btnIdx++);
    }
    else
    {
      int btnIdx = 0;
      float btnDelay = 0.1f;

      this._previousButton.Hide(btnDelay * btnIdx++, -1);
      this._addToFavButton.Hide(btnDelay * btnIdx++, -1);
      this._slideShowButton.Hide(btnDelay * btnIdx++, -1);
      this._nextButton.Hide(btnDelay * btnIdx++, -1);
      this._backButton.Hide(btnDelay * btnIdx++, -1);

      this._fullScreenTitle.text = s;
      this._fullScreenTitle.DOFade_AH(0f, 0.5f, btnDelay * btnIdx++, Ease.OutExpo, null);
      this._slideShowButton.HideLabel(btnDelay * btnIdx++);
    }
  }
  #endregion

  #region WORLD SPACE CANVAS SHAPING
  /// <summary>
  /// Rebuilds a flat quad as a vertical strip bent along a circle of radius 5000 around the origin,
  /// then resets the transform, because width, height and position are now baked into the mesh.
  /// Returns false and leaves the renderer unchanged when an edge lies at or beyond the radius.
  /// </summary>
  bool RadialMesh(MeshRenderer target)
  {
    float R = 5000.0f;
    float W = 100.0f;

    Mesh m = new Mesh();
    Transform trans = target.transform;
    float width = target.transform.localScale.x;
    float height = target.transform.localScale.y;
    float hw = width / 2;
    float hh = height / 2;

    Vector3 p = trans.localPosition;

    // The left and right edges sit at the quad's x minus and plus half its width, then get the z
    // where they meet the circle. A 1000-wide quad at x 0 gives edges at -500 and 500, each with z
    // = sqrt(25,000,000 - 250,000) ≈ 4974.94.
    Vector3 lc = new Vector3(p.x - hw, 0, 0);
    Vector3 rc = new Vector3(p.x + hw, 0, 0);

    float R2 = R * R;
    float lxx = lc.x * lc.x;
    float rxx = rc.x * rc.x;
    float l2 = R2 - lxx;
    float l22 = R2 - rxx;

    if(l2 <= 0 || l22 <= 0)
    {
      Debug.LogError("Radius too small, no intersection.");
      return false;
    }

    lc.z = Mathf.Sqrt(l2);
    rc.z = Mathf.Sqrt(l22);

    float dx = lc.x - rc.x;
    float dz = lc.z - rc.z;
    float dist = Mathf.Sqrt(dx * dx + dz * dz);
    // One segment for about every 100 units of chord, clamped to 10 to 300 segments. The 1000-wide
    // example gives exactly 10.
    int num = (int)(dist / W);
    if(num < 10)
      num = 10;
    if(num > 300)
      num = 300;

    Vector2 tl = new Vector2(lc.x, lc.z);
    Vector2 tr = new Vector2(rc.x, rc.z);

    // The edge directions are interpolated and then normalized again, so each column lies on the
    // circle rather than on the straight chord.
    tl.Normalize();
    tr.Normalize();
    float dtx = (tr.x - tl.x) / (num - 1);
    float dtz = (tr.y - tl.y) / (num - 1);

    // U runs from 0 at the left column to 1 at the right. V is 1 on the top row and 0 on the
    // bottom row.
    float dUV = 1.0f / (num - 1);

    Vector3[] vertices = new Vector3[num*2];//top and bottom
    Vector2[] uvs = new Vector2[num*2];
    Vector3[] normals = new Vector3[num*2];
    int[] triangles = new int[(num - 1)* (2*3)]; // 6quad

    // "pizza" slices

    for(int i = 0; i < num; i++)
    {
      int idx = i*2;//1-2
      Vector2 c = new Vector2(tl.x + dtx * i, tl.y + dtz * i);
      c.Normalize();
      c *= R;
      // Shifting by R puts the centre of the arc at z 0 and bends the edges back. In the 1000-wide
      // example each edge ends near z -25.06.
      c.y = c.y - R; // shift to z center, easier to work and calculate uv
      float u = dUV * i;
      vertices[idx] = new Vector3(c.x, trans.localPosition.y + hh, c.y);
      uvs[idx] = new Vector2(u, 1);
      normals[idx] = new Vector3(0, 0, -1);
      idx++;
      vertices[idx] = new Vector3(c.x, trans.localPosition.y - hh, c.y);
      uvs[idx] = new Vector2(u, 0);
      normals[idx] = new Vector3(0, 0, -1);
    }

    // generating quads
    for(int i = 0; i < num - 1; i++)
    {
      // Vertex 2i is top and 2i+1 is bottom of column i, so each quad is the triangles (2i, 2i+2,
      // 2i+1) and (2i+1, 2i+2, 2i+3).
      int t = i * 6;
      int v = i * 2; //offset to vertex

      triangles[t++] = v + 0;
      triangles[t++] = v + 2;
      triangles[t++] = v + 1;
      triangles[t++] = v + 1;
      triangles[t++] = v + 2;
      triangles[t++] = v + 3;
    }
    m.vertices = vertices;
    m.triangles = triangles;
    m.normals = normals;
    m.uv = uvs;
    // RecalculateNormals replaces the fixed normals assigned just above with ones computed from
    // the curved surface.
    m.RecalculateNormals();
    trans.localPosition = new Vector3(0, 0, 0);
    trans.localScale = new Vector3(1, 1, 1); // we know width and height already

    MeshFilter mf = target.GetComponent<MeshFilter>();
    mf.mesh = m;
    return true;
  }

  /// <summary>
  /// Bends the button's rect onto the cylinder. The button collider is then centred 100 units
  /// deeper than the bent depth, while the play, favourite, info and download icon colliders stay
  /// at that depth, so the icons are hit before the button body. When bending fails the depth stays
  /// 0.
  /// </summary>
  void RadialShift(GalleryInteractiveButton btn)
  {
    float zpos = 0;

    if(RadialShift(btn.transform))
      zpos += btn.transform.localPosition.z;

    BoxCollider bc = btn.GetComponent<BoxCollider>();
    if(bc != null)
    {
      bc.center = new Vector3(bc.center.x, bc.center.y, zpos + 100);
      bc.size = new Vector3(bc.size.x, bc.size.y, 100);
    }
    bc = btn._playIco.GetComponent<BoxCollider>();
    if(bc != null)
    {
      bc.center = new Vector3(bc.center.x, bc.center.y, zpos);
      bc.size = new Vector3(bc.size.x, bc.size.y, 100);
    }
    bc = btn._favIco.GetComponent<BoxCollider>();
    if(bc != null)
    {
      bc.center = new Vector3(bc.center.x, bc.center.y, zpos);
      bc.size = new Vector3(bc.size.x, bc.size.y, 100);
    }
    bc = btn._infoIco.GetComponent<BoxCollider>();
    if(bc != null)
    {
      bc.center = new Vector3(bc.center.x, bc.center.y, zpos);
      bc.size = new Vector3(bc.size.x, bc.size.y, 100);
    }
    bc = btn._downloadIco.GetComponent<BoxCollider>();
    if(bc != null)
    {
      bc.center = new Vector3(bc.center.x, bc.center.y, zpos);
      bc.size = new Vector3(bc.size.x, bc.size.y, 100);
    }
  }


  /// <summary>
  /// Bends every canvas-rendered child and averages the local z of those that succeeded. All child
  /// colliders then get that depth and a depth size of 100. Two children at -2 and -4 give -3; with
  /// none bent the depth stays 0.
  /// </summary>
  void RadialShift(GameObject obj)
  {
    float zpos = 0;

    int count = 0;
    CanvasRenderer[] crs = obj.GetComponentsInChildren<CanvasRenderer>();
    foreach(CanvasRenderer cr in crs)
    {
      if(RadialShift(cr.transform))
      {
        zpos += cr.transform.localPosition.z;
        count++;
      }
    }
    if(count > 0)
      zpos /= count;

    BoxCollider[] bcs = obj.GetComponentsInChildren<BoxCollider>();
    foreach(BoxCollider bc in bcs)
    {
      bc.center = new Vector3(bc.center.x, bc.center.y, zpos);
      bc.size = new Vector3(bc.size.x, bc.size.y, 100);
    }
  }

  /// <summary>
  /// Tilts and pushes back one rect so that its left and right edges touch a circle of radius 5000
  /// around world x = 0. trans must be a RectTransform, or the cast throws InvalidCastException.
  /// Returns false without changes when an edge lies at or beyond the radius.
  /// </summary>
  bool RadialShift(Transform trans)
  {
    float R = 5000.0f;
    float width = 0.04205919f;

    RectTransform rt = (RectTransform)trans;

    // The world x is divided by this constant to get canvas units, and the final depth is
    // multiplied by it again on the way back.
    float pos = rt.position.x / width;
    float w = rt.rect.width / 2;


    float xl = pos - w;
    float xr = pos + w;

    float R2 = R * R;
    float xr2 = xr * xr;
    float xl2 = xl * xl;
    float d = R2 - xl2;
    float d2 = R2 - xr2;

    if(d <= 0 || d2 <= 0)
    {
      Debug.LogError("Radius too small, no intersection.");
      return false;
    }

    // l and r are how far each edge sits behind the top of the circle, and z is their midpoint. A
    // 1000-wide rect centred at 0 gives l = r ≈ -25.06, z ≈ -25.06, chord 1000, scale 1 and no
    // turn.
    float l = Mathf.Sqrt(d) - R;
    float r = Mathf.Sqrt(d2) - R;
    float z = ((r - l) / 2.0f) + l;

    float dx = xl - xr;
    float dz = l - r;

    float length = Mathf.Sqrt(dx * dx + dz * dz);

    // Stretches x so the rect covers the chord between the two edge points instead of its flat
    // width.
    float sx = length / rt.rect.width;

    rt.localScale = new Vector3(sx * rt.localScale.x, rt.localScale.y, rt.localScale.z);

    // Turns the rect about y by the chord's slope, asin(dz / length) in degrees. This is 0 when
    // both edges are equally deep.
    float ay = Mathf.Rad2Deg * Mathf.Asin(dz / length);
    trans.localRotation = Quaternion.Euler(trans.localRotation.eulerAngles.x, trans.localRotation.eulerAngles.y + ay, trans.localRotation.eulerAngles.z);


    rt.position = new Vector3(rt.position.x, rt.position.y, rt.position.z + z * width);

    return true;
  }
  #endregion

  #region HANDLINGS
  // fill depend on data
  private void SetMessageText()
  {
    // The message is always empty in full screen. Otherwise a connection problem is reported
    // first, and an empty gallery second.
    string message = string.Empty;
    if(SceneState == E_SceneState.FullScreen)
    {
      _textMessage.text = message;
      return;
    }
    
    E_Internet se_int = GameManager.Instance.db_manager.GetInternetState();
    // States ordered below Wifi count as limited. Cellular gets its own message and any other such
    // state the no-internet message; the downloads and city views show nothing here.
    if(se_int < E_Internet.Wifi)
    {
      switch(eQuery)
      {
        case E_QueryType.BestOf:
        case E_QueryType.AllDestinations:
        case E_QueryType.Favourites:
          {
            if(se_int == E_Internet.Cellular)
            {
              message = AppSettings.k_Err_CellInternetConnection;

            }
            else
            {
              message = AppSettings.k_Err_NoInternet;
            }
            break;
          }
      }
    }
    else if(_parsedDataForCurrentGallery.Count < 1)
    {
      // An empty gallery gets a message per query. Favourites and downloads also depend on
      // eCurrentGallery, read through GameManager.Instance.sceneManager; the city view falls to
      // the default and shows nothing.
      switch(eQuery)
      {
        case E_QueryType.BestOf:
        case E_QueryType.AllDestinations:
          message = AppSettings.k_Err_Empty;
          break;
        case E_QueryType.Favourites:
          if(GameManager.Instance.sceneManager.eCurrentGallery == E_MediaType.Photo)
            message = AppSettings.k_Err_NoFavouritesPhoto;
          else
            message = AppSettings.k_Err_NoFavouritesVideo;
          break;
        case E_QueryType.Downloads:
          if(GameManager.Instance.sceneManager.eCurrentGallery == E_MediaType.Photo)
            message = AppSettings.k_Err_NoDownloadsPhoto;
          else
            message = AppSettings.k_Err_NoDownloadsVideo;
          break;
        default:
          message = string.Empty;
          break;
      }
    }
    _textMessage.text = message;
  }

  /// <summary>
  /// Switches the top row at once, with delay 0, between the back label for a city and the
  /// continent icons for every other query.
  /// </summary>
  private void SetTopLabel()
  {
    if(this.eQuery == E_QueryType.AllDestinationsCity)
    {
      this._backTopLabel.Show(0f, -1);
      this._textTopLabel.enabled = true;

      this._menuAll.Hide(0f, -1);
      this._menuEurope.Hide(0f, -1);
      this._menuAmerica.Hide(0f, -1);
      this._menuAsia.Hide(0f, -1);
      this._menuAutralia.Hide(0f, -1);
      this._menuAfrica.Hide(0f, -1);
    }
    else
    {
      this._backTopLabel.Hide(0f, -1);
      this._textTopLabel.enabled = false;

      this._menuAll.Show(0f, -1);
      this._menuEurope.Show(0f, -1);
      this._menuAmerica.Show(0f, -1);
      this._menuAsia.Show(0f, -1);
      this._menuAutralia.Show(0f, -1);
      this._menuAfrica.Show(0f, -1);
    }
  }

  /// <summary>
  /// Stores the choice so ShowAllThumbsAndMenu can select it again. Video and photo are handled
  /// separately by SetGalleryType.
  /// </summary>
  private void SelectLeftMenu(MenuIco _itemSelect)
  {
    this.ActiveLeftMenutItem = _itemSelect;

    _itemSelect.Select();
    if(_itemSelect != this._menuBestOf)
      this._menuBestOf.UnSelect();
    if(_itemSelect != this._menuDestinations)
      this._menuDestinations.UnSelect();
    if(_itemSelect != this._menuFavourites)
      this._menuFavourites.UnSelect();
    if(_itemSelect != this._menuDownloads)
      this._menuDownloads.UnSelect();
  }

  /// <summary>
  /// Rebuilds the gallery source for the current query and continent. It clears every button,
  /// returns to page 0 and empties the filtered list before choosing the source.
  /// </summary>
  private void SetItemsList()
  {
    foreach(GalleryInteractiveButton button in galleryButtons)
    {
      button.Init(null);
    }
    _currentPage = 0;

    _parsedDataForCurrentGallery.Clear();

    switch(eQuery)
    {
      case E_QueryType.BestOf:
        switch(this.eContinent)
        {
          case E_Continent.All:
            this._all360MediaData = this._bestOfMediaData;
            break;
          case E_Continent.Europe:
            this._all360MediaData = this._bestOfMediaDataEurope;
            break;
          case E_Continent.America:
            this._all360MediaData = this._bestOfMediaDataAmerica;
            break;
          case E_Continent.Asia:
            this._all360MediaData = this._bestOfMediaDataAsia;
            break;
          case E_Continent.Australia:
            this._all360MediaData = this._bestOfMediaDataAustralia;
            break;
          case E_Continent.Africa:
            this._all360MediaData = this._bestOfMediaDataAfrica;
            break;
          default:
            this._all360MediaData = this._bestOfMediaData;
            break;
        }
        break;
      case E_QueryType.AllDestinations:
        switch(this.eContinent)
        {
          case E_Continent.All:
            this._all360MediaData = this._destMediaData;
            break;
          case E_Continent.Europe:
            this._all360MediaData = this._destMediaDataEurope;
            break;
          case E_Continent.America:
            this._all360MediaData = this._destMediaDataAmerica;
            break;
          case E_Continent.Asia:
            this._all360MediaData = this._destMediaDataAsia;
            break;
          case E_Continent.Australia:
            this._all360MediaData = this._destMediaDataAustralia;
            break;
          case E_Continent.Africa:
            this._all360MediaData = this._destMediaDataAfrica;
            break;
          default:
            this._all360MediaData = this._destMediaData;
            break;
        }
        break;
      // When mdCity is null or its city has no entry in _dest360Map, _all360MediaData keeps its
      // previous list.
      case E_QueryType.AllDestinationsCity:
        if(this.mdCity != null)
        {
          List<DB_MediaData> list = null;
          if(this._dest360Map.TryGetValue(this.mdCity.poi.city, out list) && list != null)
          {
            this._all360MediaData = list;
          }
        }
        break;
      // Favourites and downloads land here and keep the previous source; their menu handlers then
      // replace it and filter again.
      default:
        break;
    }
    this.GetMediaListForType(this.eCurrentGallery, this._parsedDataForCurrentGallery, this._all360MediaData);
  }

  /// <summary>
  /// Each call rebuilds the list, so a handler that calls both SetQuery and SetContinent filters
  /// twice.
  /// </summary>
  private void SetQuery(E_QueryType _eQuery)
  {
    this.eQuery = _eQuery;
    this.SetItemsList();
  }

  private void SetContinent(E_Continent _eContinent)
  {
    this.eContinent = _eContinent;
    this.SetItemsList();
  }

  private void SelectTopMenu(MenuIco _itemSelect)
  {
    this.ActiveTopMenutItem = _itemSelect;

    _itemSelect.Select();
    if(_itemSelect != this._menuAll)
      this._menuAll.UnSelect();
    if(_itemSelect != this._menuEurope)
      this._menuEurope.UnSelect();
    if(_itemSelect != this._menuAmerica)
      this._menuAmerica.UnSelect();
    if(_itemSelect != this._menuAsia)
      this._menuAsia.UnSelect();
    if(_itemSelect != this._menuAutralia)
      this._menuAutralia.UnSelect();
    if(_itemSelect != this._menuAfrica)
      this._menuAfrica.UnSelect();
  }

  /// <summary>
  /// Every button is cleared so the next page loads fresh thumbnails. The page wraps with
  /// Helpers.mod over TotalGalleryPages.
  /// </summary>
  private void SwipeLeft()
  {
    foreach(GalleryInteractiveButton button in galleryButtons)
    {
      button.Init(null);
    }
    this._currentPage = Helpers.mod(--_currentPage, TotalGalleryPages);
    StartCoroutine(this.IE_CreateGalleryForMediaType(this._parsedDataForCurrentGallery));
  }

  private void SwipeRight()
  {
    foreach(GalleryInteractiveButton button in galleryButtons)
    {
      button.Init(null);
    }
    this._currentPage = Helpers.mod(++_currentPage, TotalGalleryPages);
    StartCoroutine(this.IE_CreateGalleryForMediaType(this._parsedDataForCurrentGallery));
  }

  /// <summary>
  /// Highlights the icon for the current media type. Any other value unselects both icons.
  /// </summary>
  private void SetGalleryType(E_MediaType eType)
  {
    switch(eType)
    {
      case E_MediaType.Video:
        this._menuVideo.Select();
        this._menuPhoto.UnSelect();
        break;
      case E_MediaType.Photo:
        this._menuVideo.UnSelect();
        this._menuPhoto.Select();
        break;
      default:
        this._menuVideo.UnSelect();
        this._menuPhoto.UnSelect();
        break;
    }
  }

  /// <summary>
  /// Started with true, it runs the loop; started with false, it clears the flag, skips the loop
  /// and stops the stored slideshow coroutine and its child coroutines. The running loop also exits
  /// once it sees the flag cleared after its current wait.
  /// </summary>
  private IEnumerator IE_SlideShow(bool play)
  {
    this.SlideShow = play;
    while(this.SlideShow)
    {
      // The index is advanced before anything is shown, so the slideshow begins with the item
      // after the one on screen.
      this._indexGallery = Helpers.mod(++this._indexGallery, this._parsedDataForCurrentGallery.Count);
      this.CurrentMediaData = this._parsedDataForCurrentGallery[this._indexGallery];

      GameManager.Instance.mediaPlayer.StopVideoPlayback();
      GameManager.Instance.mediaPlayer.AbortRequest();

      this.AddToHistory(this.CurrentMediaData);

      switch(this.CurrentMediaData.mediaType)
      {
        case E_MediaType.Photo:
          // Photos wait for display and then for a countdown of _slideShowDelay seconds; videos
          // wait for display and then until the video ends. The handles are kept so a stop can end
          // both waits.
          this._dispImageCoroutine = StartCoroutine(GameManager.Instance.mediaPlayer.IE_DisplayImage(this._parsedDataForCurrentGallery[this._indexGallery].urlTemplate));
          yield return this._dispImageCoroutine;
          this._updateCountDownCoroutine = StartCoroutine(this._slideShowButton.IE_UpdateSlideShowCountDown(this._slideShowDelay));
          yield return this._updateCountDownCoroutine;

          this.FullScreenNavigationHandler(string.Empty, true);
          break;
        case E_MediaType.Video:
          this._dispImageCoroutine = StartCoroutine(GameManager.Instance.mediaPlayer.IE_DisplayVideo(this._parsedDataForCurrentGallery[this._indexGallery].url));
          yield return this._dispImageCoroutine;
          this._updateCountDownCoroutine = StartCoroutine(GameManager.Instance.mediaPlayer.IE_WaitTillVideoEnds());
          yield return this._updateCountDownCoroutine;

          this.FullScreenNavigationHandler(string.Empty, true);
          break;
        default:
          break;
      }
    }

    Debug.Log("Scene Manager -> Stopping slideshow");
    if(this._slideShowCoroutine != null)
      StopCoroutine(this._slideShowCoroutine);
    if(!this.SlideShow)
    {
      this._slideShowButton.HideLabel(0f);
      if(this._dispImageCoroutine != null)
        StopCoroutine(this._dispImageCoroutine);
      if(this._updateCountDownCoroutine != null)
        StopCoroutine(this._updateCountDownCoroutine);
    }
  }
  #endregion

  #region COROUTINES
  /// <summary>
  /// Runs the intro. The camera fades, the full-screen controls are hidden, OnPreloadComeplete is
  /// raised, and the startup flag is cleared before the menus are shown and the message is set.
  /// </summary>
  private IEnumerator IE_FirstLaunch()
  {
    this._bStartingUp = true;

    this._bufferSpinner.SetActive(false);
    yield return StartCoroutine(GameManager.Instance.camFade.IE_FadeIn(0f, 3f));

    this.FullScreenNavigationHandler("", false);

    yield return StartCoroutine(GameManager.Instance.camFade.IE_FadeOut(0f, 0f));

    if(CyradexSceneManager.OnPreloadComeplete != null)
      CyradexSceneManager.OnPreloadComeplete();

    this._fadeLogo.enabled = false;
    this._textHeader.text = "Loading...";
    this._textBody.enabled = false;

    this._bStartingUp = false;
    this.ShowAllThumbsAndMenu(true, false);
    this.SetMessageText();
  }

  /// <summary>
  /// Hides the menus, stops any playback and aborts its request, shows the controls and waits for
  /// the media. SceneState becomes FullScreen only afterwards, so the back button does nothing
  /// while the media is loading.
  /// </summary>
  private IEnumerator IE_GoFullScreen(DB_MediaData md)
  {
    this.ShowAllThumbsAndMenu(false, false);
    GameManager.Instance.mediaPlayer.StopVideoPlayback();
    GameManager.Instance.mediaPlayer.AbortRequest();
    FullScreenNavigationHandler("", true);

    if(md.mediaType == E_MediaType.Photo)
    {
      yield return StartCoroutine(GameManager.Instance.mediaPlayer.IE_DisplayImage(md.urlTemplate));
    }
    else
    {
      yield return StartCoroutine(GameManager.Instance.mediaPlayer.IE_DisplayVideo(md.url));
    }

    this.SceneState = E_SceneState.FullScreen;

    this.SetMessageText();
  }

  /// <summary>
  /// Leaves full screen behind a camera fade. SceneState returns to Default before
  /// ShowAllThumbsAndMenu runs, since that method does nothing while the state is FullScreen.
  /// </summary>
  public IEnumerator IE_BackFromFullScreen()
  {
    GameManager.Instance.mediaPlayer.StopVideoPlayback();
    GameManager.Instance.mediaPlayer.AbortRequest();
    yield return StartCoroutine(GameManager.Instance.camFade.IE_FadeIn(0f, 0.75f));
    GameManager.Instance.mediaPlayer.SetDefaultBackground();

    this.SceneState = E_SceneState.Default;
    this._bufferSpinner.SetActive(false);

    // Stops the slideshow by starting IE_SlideShow with the flag inverted.
    if(this.SlideShow)
      StartCoroutine(this.IE_SlideShow(!this.SlideShow));

    this.FullScreenNavigationHandler(string.Empty, false);

    if(CyradexSceneManager.OnPreloadComeplete != null)
      CyradexSceneManager.OnPreloadComeplete();
    yield return new WaitForSeconds(0.5f);
    ShowAllThumbsAndMenu(true, false);
    this.SetMessageText();
    yield return StartCoroutine(GameManager.Instance.camFade.IE_FadeOut(0f, 0f));
  }

  /// <summary>
  /// Arrows appear only with more than one page, and only when online or in the downloads view,
  /// whose files are local.
  /// </summary>
  private void HandleGalleryPaging(int pagesCount)
  {
    if(pagesCount > 1 && (GameManager.Instance.db_manager.IsInternet() || eQuery == E_QueryType.Downloads))
    {
      this._leftArrow.Show(0.2f, -1);
      this._rightArrow.Show(0.4f, -1);
      this._pagingLabel.enabled = true;
    }
    else
    {
      this._leftArrow.Hide(0.2f, -1);
      this._rightArrow.Hide(0.4f, -1);
      this._pagingLabel.enabled = false;
    }
  }

  /// <summary>
  /// The history arrows need only more than one page; the history does not depend on the
  /// connection.
  /// </summary>
  private void HandleHistoryPaging(int pagesCount)
  {
    if(pagesCount > 1)
    {
      this._leftHistoryArrow.Show(0.2f, -1);
      this._rightHistoryArrow.Show(0.4f, -1);
      this._pagingHistoryLabel.enabled = true;
    }
    else
    {
      this._leftHistoryArrow.Hide(0.2f, -1);
      this._rightHistoryArrow.Hide(0.4f, -1);
      this._pagingHistoryLabel.enabled = false;
    }
  }

  /// <summary>
  /// Fills the history buttons newest first. With 7 items, 3 buttons and page 1, dataIndex starts
  /// at 7 - 1 - 3 = 3, so the buttons get items 3, 2 and 1; on page 2 they get item 0, null and
  /// null.
  /// </summary>
  private void HandleHistoryButtons()
  {
    int dataIndex = this._historyData.Count - 1 - this._currentHistoryPage * this.historyButtons.Length;
    for(int i = 0; i < this.historyButtons.Length; i++)
    {
      DB_MediaData mdGall = null;
      if(dataIndex >= 0)
      {
        mdGall = this._historyData[dataIndex];
        --dataIndex;
      }
      // A button is set up again, and its thumbnail requested, only when its item changed.
      if(this.historyButtons[i].MediaData != mdGall)
      {
        this.historyButtons[i].Init(mdGall);
        if(mdGall != null)
          GameManager.Instance.db_manager.GetThumbFromMedia(mdGall);
      }
    }
  }

  /// <summary>
  /// Fills the gallery buttons from the current page. When offline outside the downloads view,
  /// every button is cleared instead.
  /// </summary>
  private void HandleGalleryButtons()
  {
    if(GameManager.Instance.db_manager.IsInternet() || eQuery == E_QueryType.Downloads)
    {
      for(int i = 0; i < this.galleryButtons.Length; i++)
      {
        GalleryInteractiveButton gallButton = this.galleryButtons[i];
        // page - 0; index - 0 to 8; result - index
        // page - 1; index - 0 to 8; result - index + 9
        // page - 2; index - 0 to 8; result - index + 18
        int resultIndex = (this._currentPage * AppSettings.k_MaxGalleryCount) + i;
        // Slots past the end of the list are cleared; this happens on the last, partly filled
        // page.
        if(resultIndex >= this._parsedDataForCurrentGallery.Count)
        {
          gallButton.Init(null);
          continue;
        }
        // The thumbnail is requested before Init, and only when the slot's item changed.
        if(gallButton.MediaData != this._parsedDataForCurrentGallery[resultIndex])
        {
          GameManager.Instance.db_manager.GetThumbFromMedia(this._parsedDataForCurrentGallery[resultIndex]);
          gallButton.Init(this._parsedDataForCurrentGallery[resultIndex]);
        }
      }
    }
    else
    {
      for(int i = 0; i < this.galleryButtons.Length; i++)
      {
        this.galleryButtons[i].Init(null);
      }
    }
  }

  /// <summary>
  /// Builds the current page of the gallery. The mdList argument is not read; the method always
  /// works on _parsedDataForCurrentGallery. With rebuild the buttons are hidden, filled after 1 s
  /// and shown 0.75 s later; without it they are filled in place.
  /// </summary>
  private IEnumerator IE_CreateGalleryForMediaType(List<DB_MediaData> mdList, bool rebuild = true)
  {
    if(_bStartingUp)
      yield return new WaitForSeconds(4f);

    this._textMessage.text = string.Empty;

    // An empty list is logged and one frame passes, and then the build continues so the arrows and
    // buttons are cleared.
    if(this._parsedDataForCurrentGallery.Count == 0)
    {
      Debug.LogError("Scene Manager -> No content parsed from 360 media list.");
      yield return null;
    }

    // Navigation shit
    this.HandleGalleryPaging(this.TotalGalleryPages);
    this.UpdatePagingLabel(this._pagingLabel, this.TotalGalleryPages, this._currentPage);

    if(rebuild)
    {
      for(int i = 0; i < galleryButtons.Length; i++)
      {
        GalleryInteractiveButton btn = galleryButtons[i];
        btn.Hide(0.1f * i, -1);
      }
      yield return new WaitForSeconds(1f);
    }
    this.HandleGalleryButtons();
    yield return new WaitForSeconds(0.75f);

    if(rebuild)
    {
      for(int i = 0; i < galleryButtons.Length; i++)
      {
        GalleryInteractiveButton btn = galleryButtons[i];
        btn.Show(0.1f * i, -1, 1f);
      }
    }

    // The message is set last, because it depends on the count of the list just built.
    SetMessageText();
  }

  /// <summary>
  /// Rebuilds the history strip with a hide, wait, fill and show sequence. An empty list is logged,
  /// one frame passes and the rebuild still runs.
  /// </summary>
  private IEnumerator IE_CreateHistory(List<DB_MediaData> mdList)
  {
    if(mdList.Count == 0)
    {
      Debug.LogError("Scene Manager -> No hitory items in list.");
      yield return null;
    }
    // The label is updated before the animation only when there is more than one page's worth of
    // items; it is always updated again after the buttons are filled.
    if(mdList.Count > this.historyButtons.Length)
      this.UpdatePagingLabel(this._pagingHistoryLabel, this.TotalHistoryPages, this._currentHistoryPage);

    HandleHistoryPaging(TotalHistoryPages);

    for(int i = 0; i < this.historyButtons.Length; i++)
    {
      GalleryInteractiveButton btn = this.historyButtons[i];
      btn.Hide(0.1f * i, -1);
    }
    // 0.3 s lets the hide animation start before the buttons get new items.
    yield return new WaitForSeconds(0.3f);
    this.HandleHistoryButtons();
    yield return new WaitForSeconds(0.75f);

    this.UpdatePagingLabel(this._pagingHistoryLabel, this.TotalHistoryPages, this._currentHistoryPage);
    for(int i = 0; i < this.historyButtons.Length; i++)
    {
      GalleryInteractiveButton btn = this.historyButtons[i];
      btn.Show(0.1f * i, -1, 0.75f);
    }
  }
  #endregion
}
