/*
 * Fetches two JSON feeds over HTTP, "best of" and "destinations", parses each on a worker thread
 * into shared maps and lists, and splits the results by continent and city. Update runs on Unity's
 * main thread and drives a small state machine per feed: it starts the request, waits for the
 * parser to set the parsed flag, then raises the static event once. The destinations feed is
 * requested only after the best-of event has been delivered, because destination grouping reads
 * the best-of list. Place descriptions and thumbnails are fetched on demand, and data shared with
 * parser threads is guarded by the sync lock.
 */
using BestHTTP;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DB_Manager : MonoBehaviour
{

    #region AsyncResponse
    /// <summary>
    /// Receives the full best-of list and its five continent subsets. The manager's own list
    /// instances are passed, so subscribers hold the same objects the manager fills.
    /// </summary>
    public delegate void BestOfParsedDelegate
    (
        List<DB_MediaData> bestOfMediaData,
        List<DB_MediaData> bestOfMediaDataEurope,
        List<DB_MediaData> bestOfMediaDataAmerica,
        List<DB_MediaData> bestOfMediaDataAsia,
        List<DB_MediaData> bestOfMediaDataAustralia,
        List<DB_MediaData> bestOfMediaDataAfrica
    );
    /// <summary>
    /// Raised from Update at most once per successful parse, and only when a handler is attached.
    /// Without a subscriber, the best-of data is never marked as delivered, so destinations are
    /// never requested.
    /// </summary>
    public static event BestOfParsedDelegate OnBestOfParsed;
    /// <summary>
    /// Receives the per-city summary list, its continent subsets and the map from city id to every
    /// media item for that city.
    /// </summary>
    public delegate void DestinationsParsedDelegate
    (
        List<DB_MediaData> destMediaData,
        List<DB_MediaData> destMediaDataEurope,
        List<DB_MediaData> destMediaDataAmerica,
        List<DB_MediaData> destMediaDataAsia,
        List<DB_MediaData> destMediaDataAustralia,
        List<DB_MediaData> destMediaDataAfrica,
        Dictionary<String, List<DB_MediaData>> cityToMediaMap
    );
    /// <summary>
    /// Raised from Update once the destinations parse has produced at least one summary entry and a
    /// handler is attached.
    /// </summary>
    public static event DestinationsParsedDelegate OnDestinationsParsed;
    #endregion

    /// <summary>
    /// Hands the finished response from the HTTP callback to the ParseBestOf thread. The parser
    /// clears it after reading the text.
    /// </summary>
    HTTPResponse _responseBestOf;
    /// <summary>
    /// True while a best-of request or parse is in flight. Update uses it so that a second request
    /// is not started meanwhile.
    /// </summary>
    bool _bBestOfRunning = false;
    /// <summary>
    /// Set only when parsing produced at least one media item. While it stays false, Update
    /// requests the feed again on a later frame.
    /// </summary>
    bool _bBestOfParsed = false;
    /// <summary>
    /// Set once OnBestOfParsed has been raised. It gates both that event and the start of the
    /// destinations request.
    /// </summary>
    bool _bBestOfUpdated = false;
    /// <summary>
    /// Destinations counterpart of _responseBestOf, consumed and cleared by ParseDestinations.
    /// </summary>
    HTTPResponse _responseDestinations;
    bool _bDestinationsRunning = false;
    bool _bDestinationsParsed = false;
    bool _bDestinationsUpdated = false;

    /// <summary>
    /// City id to all media for that city, built in ParseDestinations from best-of media first and
    /// then destinations media.
    /// </summary>
    Dictionary<String, List<DB_MediaData>> _cityToMediaList360Map = new Dictionary<String, List<DB_MediaData>>();

    /// <summary>
    /// Every best-of media item in feed order. A media id that repeats in the feed is added once
    /// per occurrence, but as the same object.
    /// </summary>
    List<DB_MediaData> _media360BestOf = new List<DB_MediaData>();
    List<DB_MediaData> _media360BestOfEurope = new List<DB_MediaData>();
    List<DB_MediaData> _media360BestOfAmerica = new List<DB_MediaData>();
    List<DB_MediaData> _media360BestOfAsia = new List<DB_MediaData>();
    List<DB_MediaData> _media360BestOfAustralia = new List<DB_MediaData>();
    List<DB_MediaData> _media360BestOfAfrica = new List<DB_MediaData>();

    // destinations pages
    List<DB_MediaData> _mediaAll360Destinations = new List<DB_MediaData>();

    /// <summary>
    /// Per-city summary entries, at most one photo and one video per city, built in
    /// ParseDestinations rather than taken directly from the feed.
    /// </summary>
    List<DB_MediaData> _media360Dest = new List<DB_MediaData>();
    List<DB_MediaData> _media360DestEurope = new List<DB_MediaData>();
    List<DB_MediaData> _media360DestAmerica = new List<DB_MediaData>();
    List<DB_MediaData> _media360DestAsia = new List<DB_MediaData>();
    List<DB_MediaData> _media360DestAustralia = new List<DB_MediaData>();
    List<DB_MediaData> _media360DestAfrica = new List<DB_MediaData>();

    Dictionary<String, String> _categoriesMap = new Dictionary<String, String>();// id_city -> name

    Dictionary<String, DB_Poi> _placesMap = new Dictionary<String, DB_Poi>();// id_place -> poi
    Dictionary<String, DB_MediaData> _mediaMap = new Dictionary<String, DB_MediaData>();// id_media -> media data

    /// <summary>
    /// Queue of places whose detail response has arrived and awaits ParseDetail. It is filled in
    /// GetDetailFromPoiCallback and drained under the lock.
    /// </summary>
    List<DB_Poi> _placesToParseDetailList = new List<DB_Poi>();

    // lock object guarding the data shared with the parser threads
    object sync = new object();

    /// <summary>
    /// Chooses 1080p over source URLs on large-texture devices in GetVideoUrl. It is true from
    /// Awake until the best-of feed supplies its own "fullhd" value.
    /// </summary>
    public bool ForceFullHd
    {
        get;
        private set;
    }

    #region MonoBehaviour
    void Awake()
    {
        // Runs before Start calls HTTPManager.Setup. With the default argument it only logs the
        // cache count, turns caching off and starts clearing the cache.
        CheckCache();
        ForceFullHd = true;
    }

    // Use this for initialization
    void Start()
    {
        //the library setup
        BestHTTP.HTTPManager.Setup();
        BestHTTP.HTTPManager.KeepAliveDefaultValue = true;
        // Lets up to ten parallel connections run against one host, so thumbnail and detail
        // requests can overlap.
        BestHTTP.HTTPManager.MaxConnectionPerServer = 10;
    }

    // Update is called once per frame
    void Update()
    {
        // New requests start only while some network is reachable. Delivery of already parsed data
        // below does not depend on connectivity.
        if (IsInternet())
        {
            // Also serves as the retry path: a failed request or an empty parse clears Running
            // without setting Parsed, so this condition holds again on the next frame.
            if (!_bBestOfParsed && !_bBestOfRunning)
            {
                GetBestOf();
            }
            // Waits for _bBestOfUpdated because ParseDestinations merges _media360BestOf into the
            // city map, and the category names from best-of must already exist.
            if (_bBestOfUpdated && !_bDestinationsParsed && !_bDestinationsRunning)
            {
                GetDestinations();
            }
        }

        // The parsed flag is set on the parser thread. Raising the event here keeps subscriber
        // code on the main thread.
        if (!_bBestOfUpdated && _bBestOfParsed && OnBestOfParsed != null)
        {
            OnBestOfParsed
            (
                _media360BestOf,
                _media360BestOfEurope,
                _media360BestOfAmerica,
                _media360BestOfAsia,
                _media360BestOfAustralia,
                _media360BestOfAfrica
            );
            // Marks the data as delivered, so later frames neither raise the event again nor block
            // the destinations request.
            _bBestOfUpdated = true;
        }
        if (!_bDestinationsUpdated && _bDestinationsParsed && OnDestinationsParsed != null)
        {
            OnDestinationsParsed
            (
                _media360Dest,
                _media360DestEurope,
                _media360DestAmerica,
                _media360DestAsia,
                _media360DestAustralia,
                _media360DestAfrica,
                _cityToMediaList360Map
            );
            _bDestinationsUpdated = true;
        }
    }

    void OnDestroy()
    {
    }
    #endregion

    #region VerifyData
    /// <summary>
    /// Rewrites the "media/" path segment to pick a resolution from the GPU's largest texture size.
    /// For example, 2048 gives the 720p path, and 4096 gives 1080p. 8192 gives 1080p while
    /// ForceFullHd is true and the unchanged URL once the feed sets it false.
    /// </summary>
    public string GetVideoUrl(string strUrl)
    {
        if (Mathf.RoundToInt(SystemInfo.maxTextureSize) < 3000)
        {
            // Replace affects every occurrence of "media/" in the URL, not just the first.
            return strUrl.Replace("media/", "media/720p/");
        }
        else if (ForceFullHd || Mathf.RoundToInt(SystemInfo.maxTextureSize) < 5000)
        {
            return strUrl.Replace("media/", "media/1080p/");
        }

        return strUrl;
    }

    public E_Internet GetInternetState()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return E_Internet.None;
        }
        else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
        {
            return E_Internet.Cellular;
        }
        else // NetworkReachability.ReachableViaLocalAreaNetwork:
        {
            return E_Internet.Wifi;
        }
    }

    public bool IsInternet()
    {
        // Returns false for every state ordered below Cellular in E_Internet, so the result rests
        // on that enum's member order.
        if (GetInternetState() < E_Internet.Cellular)
        {
            return false;
        }
        else
        {
            return true;
        }
    }
    #endregion

    #region Best Of
    /// <summary>
    /// Starts the best-of download. The response callback either resets the running flag for a
    /// retry or hands the response to a new ParseBestOf thread.
    /// </summary>
    void GetBestOf()
    {
        // Guards against a second concurrent request when the method is called outside Update's
        // own check.
        if (_bBestOfParsed || _bBestOfRunning)
        {
            return;
        }
        // Running is set under the lock because parser threads read and write these flags.
        lock (sync)
        {
            _responseBestOf = null;
            _bBestOfParsed = false;
            _bBestOfRunning = true;
        }

        HTTPRequest request = new HTTPRequest(new Uri("https://panorama-api.example/odi/"),
        (req, resp) =>
        {
            DB_Status status = HandleRequest(req, resp);
            // On a transport or HTTP failure, only Running is cleared. Parsed stays false, so
            // Update sends the request again on a later frame.
            if (CheckError(status, false, "No Best Of data received."))
            {
                _bBestOfRunning = false;
                return;
            }

            lock (sync)
            {
                // Stored under the lock so the parser thread started next reads a fully assigned
                // reference.
                _responseBestOf = resp;
            }

            // Parsing moves off the callback thread so that a large JSON body does not stall it.
            Thread bestOf = new Thread(ParseBestOf);
            bestOf.Start();
        });

        request.AddHeader("x-api-key", "YOUR_API_KEY");
        // Sets the streaming fragment size to 1 MB.
        request.StreamFragmentSize = 1 * 1024 * 1024;
        // Per-request cache bypass, in addition to the global IsCachingDisabled set in CheckCache.
        request.DisableCache = true;
        request.Send();
    }

    /// <summary>
    /// Worker-thread parser for the best-of feed. It registers each city's name, creates or reuses
    /// places and media through the shared id maps, and appends the media to _media360BestOf. It
    /// then fills the continent lists and publishes the parsed flag under the lock.
    /// </summary>
    void ParseBestOf()
    {
        // response holder
        string p_sResponse = String.Empty;

        // acquire lock
        lock (sync)
        {
            // Copies the text and clears the field in one locked step, so the response is consumed
            // exactly once.
            p_sResponse = _responseBestOf.DataAsText;
            _responseBestOf = null;
        }

        // parse JSON string data response
        JSONObject p_returnedData = new JSONObject(p_sResponse);

        // HandleDB checks the "status_code" field inside the JSON body, which is separate from the
        // HTTP status already checked in the callback.
        DB_Status status = HandleDB(p_returnedData);
        if (CheckError(status, false, "Something went wrong while parsing Best Of."))
        {
            _bBestOfRunning = false;
            return;
        }

        // A missing "fullhd" key keeps full HD forced, and a present key sets the flag to its
        // boolean value.
        ForceFullHd = p_returnedData["fullhd"] == null || p_returnedData["fullhd"].b;

        JSONObject p_jsonData = p_returnedData["data"];

        // parse each bundle in big JSON
        if (CheckError(status, p_jsonData == null || !p_jsonData.IsArray, "No Best Of data available."))
        {
            _bBestOfRunning = false;
            return;
        }
        if (p_jsonData.IsArray)
        {
            for (int p_jsonDataIndex = 0; p_jsonDataIndex < p_jsonData.list.Count; p_jsonDataIndex++)
            {
                JSONObject p_jsonCategory = p_jsonData[p_jsonDataIndex];

                JSONObject p_jsonMedia = p_jsonCategory["media"];
                // Any of these keys missing from an entry makes the indexer return null, and the
                // .str access would then throw on this thread.
                string p_sLocationID = p_jsonCategory["id_place"].str;
                string p_sDisplayName = p_jsonCategory["name"].str;
                string p_sDisplayNameSuffix = p_jsonCategory["name_suffix"].str;
                string id_city = p_jsonCategory["city"].str;

                // The numeric continent code is stored on the place and later matched in
                // GetMediaForContinent.
                int p_iContinentID = (int)p_jsonCategory["continent"].i;
                bool p_bArtificial = p_jsonCategory["artificial"] != null && p_jsonCategory["artificial"].b;
                lock (sync)
                {
                    //City names. Like "Vienna" or "Helsinki"
                    _categoriesMap[id_city] = p_sDisplayName;
                }

                // Only non-artificial places need media. An artificial place with no media still
                // gets a place object, but contributes nothing to _media360BestOf.
                if (!p_bArtificial)
                {
                    if (p_jsonMedia == null || !p_jsonMedia.IsArray || p_jsonMedia.Count < 1)
                    {
                        Debug.LogError("No media for Best of place ->" + p_sLocationID);
                        continue;
                    }
                }

                DB_Poi p_oLocationInterface = null;
                lock (sync)
                {
                    // Reuses a place already seen under this id. The first entry's name, city and
                    // continent are then kept even if a later entry differs.
                    if (!_placesMap.TryGetValue(p_sLocationID, out p_oLocationInterface) || p_oLocationInterface == null)
                    {
                        // The final argument is true here, while ParseDestinations passes false
                        // for places it creates first.
                        p_oLocationInterface = new DB_Poi(p_sLocationID, p_sDisplayName, p_sDisplayNameSuffix, id_city, 
                            p_iContinentID, true);
                        _placesMap[p_sLocationID] = p_oLocationInterface;
                    }
                }

                // p_jsonMedia is the media file list inside this json bundle; an artificial place may have none
                for (int p_jsonMediaIndex = 0; p_jsonMedia != null && p_jsonMediaIndex < p_jsonMedia.list.Count; p_jsonMediaIndex++)
                {
                    string p_sMediaID = p_jsonMedia[p_jsonMediaIndex]["id_media"].str;
                    string p_sMediaType = p_jsonMedia[p_jsonMediaIndex]["type"].str;
                    // Backslashes are stripped, so escaped slashes such as "\/" become "/".
                    string p_sMediaUrl = p_jsonMedia[p_jsonMediaIndex]["url"].str.Replace("\\", String.Empty);
                    string p_sMediaUrlTemplate = p_jsonMedia[p_jsonMediaIndex]["url_template"].str.Replace("\\", String.Empty);
                    // Any type string containing "video" counts as video, and every other type
                    // string counts as a photo.
                    E_MediaType p_eMediaType = (p_sMediaType.Contains("video")) ? E_MediaType.Video : E_MediaType.Photo;

                    DB_MediaData p_oMediaDataInterface = null;
                    lock (sync)
                    {
                        // create the media if it is not in the map yet
                        if (!_mediaMap.TryGetValue(p_sMediaID, out p_oMediaDataInterface) || p_oMediaDataInterface == null)
                        {
                            // Created once per media id in the shared map, so ParseDestinations
                            // later finds the same object for an id the best-of feed already
                            // listed.
                            p_oMediaDataInterface = new DB_MediaData(p_eMediaType, p_sMediaUrl, p_sMediaUrlTemplate,
                                                                        p_sDisplayName, p_sMediaID, p_oLocationInterface);
                            _mediaMap[p_sMediaID] = p_oMediaDataInterface;
                        }
                    }

                    // Added outside the lock, because only this thread writes the list until the
                    // parsed flag is published.
                    _media360BestOf.Add(p_oMediaDataInterface);
                }

            }
        }

        // Each continent list is cleared and refilled from the full list, so these calls must
        // follow the loop that fills _media360BestOf.
        GetMediaForContinent(E_Continent.Europe, _media360BestOfEurope, _media360BestOf);
        GetMediaForContinent(E_Continent.America, _media360BestOfAmerica, _media360BestOf);
        GetMediaForContinent(E_Continent.Asia, _media360BestOfAsia, _media360BestOf);
        GetMediaForContinent(E_Continent.Australia, _media360BestOfAustralia, _media360BestOf);
        GetMediaForContinent(E_Continent.Africa, _media360BestOfAfrica, _media360BestOf);

        lock (sync)
        {
            // An empty result leaves Parsed false. Update then treats it as not loaded and
            // requests the feed again.
            if (_media360BestOf.Count > 0)
            {
                _bBestOfParsed = true;
            }
            _bBestOfRunning = false;
        }
    }
    #endregion

    #region Destinations
    /// <summary>
    /// Same request flow as GetBestOf, but for the destinations feed. Update only calls it after
    /// the best-of event has been delivered.
    /// </summary>
    void GetDestinations()
    {
        if (_bDestinationsParsed || _bDestinationsRunning)
        {
            return;
        }
        lock (sync)
        {
            _responseDestinations = null;
            _bDestinationsParsed = false;
            _bDestinationsRunning = true;
        }
        // On success the response goes to a new ParseDestinations thread. On failure Running is
        // cleared, so Update retries on a later frame.
        HTTPRequest request = new HTTPRequest(new Uri("https://panorama-api.example/destinations/"),
        (req, resp) =>
        {
            DB_Status status = HandleRequest(req, resp);
            if (CheckError(status, false, "No Destinations data received."))
            {
                _bDestinationsRunning = false;
                return;
            }

            lock (sync)
            {
                _responseDestinations = resp;
            }

            Thread dest = new Thread(ParseDestinations);
            dest.Start();
        });

        request.AddHeader("x-api-key", "YOUR_API_KEY");
        request.StreamFragmentSize = 1 * 1024 * 1024;
        request.DisableCache = true;
        request.Send();
    }

    /// <summary>
    /// Worker-thread parser for the destinations feed. It collects destination media, merges them
    /// with the best-of media into per-city lists, and reduces each city to at most one photo and
    /// one video summary entry. It then fills the continent lists and publishes the parsed flag.
    /// </summary>
    void ParseDestinations()
    {
        // response holder
        string p_sResponse = string.Empty;

        // acquire lock
        lock (sync)
        {
            // Consumes the handed-over response exactly once, as in ParseBestOf.
            p_sResponse = _responseDestinations.DataAsText;
            _responseDestinations = null;
        }

        // parse JSON string data response
        JSONObject p_returnedData = new JSONObject(p_sResponse);

        DB_Status status = HandleDB(p_returnedData);
        if (CheckError(status, false, "Something went wrong while parsing Destinations."))
        {
            _bDestinationsRunning = false;
            return;
        }

        // parse each bundle in big JSON
        JSONObject p_jsonData = p_returnedData["data"];
        // Fails when the body status is not 200 or when "data" is missing or not an array. Either
        // way only Running is cleared, so the feed is fetched again.
        if (CheckError(status, p_jsonData == null || !p_jsonData.IsArray, "No Destinations data available."))
        {
            _bDestinationsRunning = false;
            return;
        }

        if (p_jsonData.IsArray)
        {
            for (int j = 0; j < p_jsonData.list.Count; j++)
            {
                JSONObject jsonCategory = p_jsonData[j];
                JSONObject jsonMedia = jsonCategory["media"];

                string p_sLocationID = jsonCategory["id_place"].str;
                string p_sDisplayName = jsonCategory["name"].str;
                string p_sDisplayNameSuffix = jsonCategory["name_suffix"].str;
                string p_sCityID = jsonCategory["city"].str; // id_city

                int p_iContinentID = (int)jsonCategory["continent"].i;
                // A missing "category" key counts as false.
                bool bCategory = jsonCategory["category"] != null && jsonCategory["category"].b;

                // Unlike best-of, every destinations entry without media is skipped, including its
                // category naming below.
                if (jsonMedia == null || !jsonMedia.IsArray || jsonMedia.Count < 1)
                {
                    Debug.LogError("No media for Destinations place ->" + p_sLocationID);
                    continue;
                }

                if (bCategory)
                {
                    string name = null;
                    // Names from the best-of feed take precedence. The name suffix is used only
                    // for a city that has no name yet.
                    if (!_categoriesMap.TryGetValue(p_sCityID, out name) || name == null)
                    {
                        _categoriesMap[p_sCityID] = p_sDisplayNameSuffix;
                    }
                }

                // Places first created by the best-of feed are reused as they are, keeping their
                // best-of name and city.
                DB_Poi p_oLocationInterface = null;
                lock (sync)
                {
                    if (!_placesMap.TryGetValue(p_sLocationID, out p_oLocationInterface) || p_oLocationInterface == null)
                    {
                        p_oLocationInterface = new DB_Poi(p_sLocationID, p_sDisplayName, p_sDisplayNameSuffix, p_sCityID, 
                            p_iContinentID, false);
                        _placesMap[p_sLocationID] = p_oLocationInterface;
                    }
                }

                for (int mediaIndex = 0; mediaIndex < jsonMedia.list.Count; mediaIndex++)
                {
                    string mediaId = jsonMedia[mediaIndex]["id_media"].str;
                    string mediaType = jsonMedia[mediaIndex]["type"].str;
                    string mediaUrl = jsonMedia[mediaIndex]["url"].str.Replace("\\", String.Empty);
                    string mediaUrlTemplate = jsonMedia[mediaIndex]["url_template"].str.Replace("\\", String.Empty);
                    E_MediaType eMediaType = (mediaType.Contains("video")) ? E_MediaType.Video : E_MediaType.Photo;
                    DB_MediaData p_oMediaDataInterface = null;
                    lock (sync)
                    {
                        // A media id already created by the best-of feed resolves to that same
                        // object. This lets the duplicate check further down match by reference.
                        if (!_mediaMap.TryGetValue(mediaId, out p_oMediaDataInterface) || p_oMediaDataInterface == null)
                        {
                            p_oMediaDataInterface = new DB_MediaData(eMediaType, mediaUrl, mediaUrlTemplate,
                                                                    p_sDisplayName, mediaId, p_oLocationInterface);
                            _mediaMap[mediaId] = p_oMediaDataInterface;
                        }
                    }
                    // The list collects destination media in feed order before they are grouped by
                    // city.
                    _mediaAll360Destinations.Add(p_oMediaDataInterface);
                }
            }
        }

        // Shared out-variable for the TryGetValue lookups in both grouping loops below.
        List<DB_MediaData> mediaDataList = null;

        // fill in
        {
            lock (sync)
            {
                foreach (var kv in _categoriesMap)
                {
                    // Creates an empty list for every known city. This includes cities named only
                    // by best-of entries that were skipped for lacking media.
                    _cityToMediaList360Map[kv.Key] = new List<DB_MediaData>();
                }

                // Best-of media go into the city lists first, so each city's first photo and
                // video, and thus its summary entry, prefer best-of media.
                foreach (DB_MediaData bestOfData in _media360BestOf)
                {
                    if (_cityToMediaList360Map.TryGetValue(bestOfData.poi.city, out mediaDataList) && mediaDataList != null)
                    {
                        mediaDataList.Add(bestOfData);
                    }
                    else
                    {
                        // Reached only for a city missing from _categoriesMap. The city gets a new
                        // list and is named after the media's place.
                        _cityToMediaList360Map[bestOfData.poi.city] = new List<DB_MediaData>();
                        _cityToMediaList360Map[bestOfData.poi.city].Add(bestOfData);
                        _categoriesMap[bestOfData.poi.city] = bestOfData.poi.name;
                    }
                }
            }
        }

        foreach (DB_MediaData destinationsData in _mediaAll360Destinations)
        {
            // Destination media are added only to cities that already have a list, that is cities
            // named by either feed.
            if (_cityToMediaList360Map.TryGetValue(destinationsData.poi.city, out mediaDataList) && mediaDataList != null)
            {
                bool bAdd = false;
                // The check is by reference. For example, a destinations entry whose id_media was
                // already in the best-of feed resolves to the same object through _mediaMap and is
                // not added twice.
                for (int i = 0; i < mediaDataList.Count; i++)
                {
                    if (mediaDataList[i] == destinationsData)
                    {
                        bAdd = true;
                        break;
                    }
                }

                if (!bAdd)
                {
                    mediaDataList.Add(destinationsData);
                }
            }
            else
            {
                // A media item whose city has no list is logged and left out of every city list.
                Debug.LogError("No category for media->" + destinationsData.poi.id + "," + destinationsData.guid + "," + destinationsData.poi.city);
            }
        }


        // Builds the summary list in the order the city map enumerates. For a city list [photo A,
        // video B, photo C], it adds one entry from A and one from B, then stops.
        foreach (var kv in _cityToMediaList360Map)
        {
            bool bAddPhoto = false;
            bool bAddVideo = false;
            foreach (DB_MediaData data in kv.Value)
            {
                if (!bAddPhoto && data.mediaType == E_MediaType.Photo)
                {
                    string name = null;
                    if (_categoriesMap.TryGetValue(data.poi.city, out name) && name != null)
                    {
                        // A new place and media object are built for each summary rather than
                        // reusing the original. The summary carries the city's name and the
                        // original's URLs and continent under the fixed ids "cityPhotoPoi" and
                        // "cityPhoto".
                        DB_Poi poi = new DB_Poi("cityPhotoPoi", name, String.Empty, data.poi.city, data.poi.continent, false);
                        DB_MediaData mediaData = new DB_MediaData(E_MediaType.Photo, data.url, data.urlTemplate, name, "cityPhoto", poi);
                        _media360Dest.Add(mediaData);
                        bAddPhoto = true;
                    }
                    else
                    {
                        Debug.LogError("No category for photo media->" + data.poi.id + "," + data.guid + "," + data.poi.city);
                    }
                }

                // Same as the photo branch, using the first video in the city's list.
                if (!bAddVideo && data.mediaType == E_MediaType.Video)
                {
                    string name = null;
                    if (_categoriesMap.TryGetValue(data.poi.city, out name) && name != null)
                    {
                        DB_Poi poi = new DB_Poi("cityVideoPoi", name, String.Empty, data.poi.city, data.poi.continent, false);
                        DB_MediaData mediaData = new DB_MediaData(E_MediaType.Video, data.url, data.urlTemplate, name, "cityVideo", poi);
                        _media360Dest.Add(mediaData);
                        bAddVideo = true;
                    }
                    else
                    {
                        Debug.LogError("No category for video media->" + data.poi.id + "," + data.guid + "," + data.poi.city);
                    }
                }

                // Stops scanning the city once both kinds are found. A city with only photos
                // yields a single entry.
                if (bAddPhoto && bAddVideo)
                {
                    break;
                }
            }
        }

        // The continent lists are taken from the summary list, not from the full destination
        // media.
        GetMediaForContinent(E_Continent.Europe, _media360DestEurope, _media360Dest);
        GetMediaForContinent(E_Continent.America, _media360DestAmerica, _media360Dest);
        GetMediaForContinent(E_Continent.Asia, _media360DestAsia, _media360Dest);
        GetMediaForContinent(E_Continent.Australia, _media360DestAustralia, _media360Dest);
        GetMediaForContinent(E_Continent.Africa, _media360DestAfrica, _media360Dest);

        lock (sync)
        {
            // As with best-of, an empty summary leaves Parsed false, so the feed is requested
            // again.
            if (_media360Dest.Count > 0)
            {
                _bDestinationsParsed = true;
            }
            _bDestinationsRunning = false;
        }
    }
    #endregion

    #region Detail
    /// <summary>
    /// Runs on a thread started per detail callback and drains the shared queue until it is empty.
    /// Several such threads may run at once, but each place is taken from the queue by one of them
    /// only, because the take happens under the lock.
    /// </summary>
    void ParseDetail()
    {
        while (true)
        {
            DB_Poi p_oLocationInterface = null;
            lock (sync)
            {
                // Takes the oldest queued place and removes it in one locked step.
                if (_placesToParseDetailList.Count > 0)
                {
                    p_oLocationInterface = _placesToParseDetailList[0];
                    _placesToParseDetailList.RemoveAt(0);
                }
            }

            // An empty queue ends this thread. Places queued later are handled by the thread their
            // own callback starts.
            if (p_oLocationInterface == null)
            {
                return;
            }

            // Response data holder
            string p_sPOIdescription = String.Empty;

            // The response is read and cleared outside the lock. It was set under the lock before
            // the place was queued.
            p_sPOIdescription = p_oLocationInterface.responseDetailData.DataAsText;
            p_oLocationInterface.responseDetailData = null;

            // An empty body ends the thread rather than moving to the next place. Any places still
            // queued wait for the thread started by the next detail callback.
            if (String.IsNullOrEmpty(p_sPOIdescription))
            {
                return;
            }
            JSONObject p_returnedData = new JSONObject(p_sPOIdescription);
            if (p_returnedData == null)
            {
                return;
            }

            DB_Status status = HandleDB(p_returnedData);
            // A non-200 body status skips this place, leaving descSet false, so GetDetailFromPoi
            // can fetch it again.
            if (CheckError(status, false, "Something went wrong while parsing detail."))
            {
                continue;
            }

            // parse each bundle in big JSON
            JSONObject p_jsonData = p_returnedData["data"]["place"];
            // Skips places whose body lacks a place object, a description or its text, using the
            // JSONObject's own boolean test.
            if (CheckError(status, p_jsonData == null || !p_jsonData.IsObject || !p_jsonData["description"] || !p_jsonData["description"]["text"],
                                                                    "No detail data available."))
            {
                continue;
            }
            p_oLocationInterface.description = p_jsonData["description"]["text"].str;
            // Turns the two-character sequence backslash-n in the text into real line breaks.
            p_oLocationInterface.description = p_oLocationInterface.description.Replace("\\n", "\n");

            // A provider credit and a translation credit are each appended on their own lines, and
            // only when non-empty.
            string provider = p_jsonData["description"]["provider"].str;
            if (provider != null && provider.Length > 0)
            {
                p_oLocationInterface.description += "\r\n\r\nprovided by " + provider;
            }
            string tranlsation_provider = p_jsonData["description"]["translation_provider"].str;
            if (tranlsation_provider != null && tranlsation_provider.Length > 0)
            {
                p_oLocationInterface.description += "\r\ntranslated by " + tranlsation_provider;
            }

            // Marks the description as final, so later GetDetailFromPoi calls for this place
            // return at once.
            p_oLocationInterface.descSet = true;

        }
    }

    // check request status -> queue the POI for parsing -> parse the detail on a new thread
    void GetDetailFromPoiCallback(HTTPRequest req, HTTPResponse resp, DB_Poi poi)
    {
        // Transport or HTTP failures are logged and dropped. The place is not queued and stays
        // without a description.
        DB_Status status = HandleRequest(req, resp);
        if (CheckError(status, false, "No detail data received."))
        {
            return;
        }

        // The response is attached and the place queued under the same lock that ParseDetail uses
        // to dequeue.
        lock (sync)
        {
            poi.responseDetailData = resp;
            _placesToParseDetailList.Add(poi);
        }

        // One thread is started per response. It may also parse places queued by other callbacks.
        Thread detail = new Thread(ParseDetail);
        detail.Start();
    }

    /// <summary>
    /// Requests the description of one place by id. Calls made before the first response completes
    /// each send their own request, because descSet is only set after parsing.
    /// </summary>
    public void GetDetailFromPoi(DB_Poi poi)
    {
        if (poi.descSet)
        {
            return;
        }
        HTTPRequest request = new HTTPRequest(new Uri("https://places-api.example/1.0/en/places/" + poi.id),
        (req, resp) =>
        {
            GetDetailFromPoiCallback(req, resp, poi);
        });

        request.AddHeader("x-api-key", "YOUR_API_KEY");
        request.StreamFragmentSize = 1 * 1024 * 1024;
        request.DisableCache = true;
        request.Send();
    }
    #endregion

    #region Thumb
    /// <summary>
    /// Stores the raw thumbnail bytes on the media object. No decoding happens here.
    /// </summary>
    void GetThumbFromMediaCallback(HTTPRequest req, HTTPResponse resp, DB_MediaData media)
    {
        DB_Status status = HandleRequest(req, resp);
        if (CheckError(status, false, "No thumb data received."))
        {
            return;
        }

        // Setting thumbData makes later GetThumbFromMedia calls return at once.
        media.thumbData = resp.Data;

        // kb per thumb picture
        int kb = media.thumbData.Length / 1024;
        // Integer division truncates, so 52,223 bytes gives 50 and passes, while 52,224 bytes
        // gives 51 and is logged.
        if (kb > 50)
        {
            Debug.LogError("Thumb Size: " + kb + " Kb");
        }
    }

    /// <summary>
    /// Fetches a thumbnail only if the media has none yet. Concurrent calls before a response
    /// arrives each send a request.
    /// </summary>
    public void GetThumbFromMedia(DB_MediaData media)
    {
        if (media.thumbData != null)
        {
            return;
        }

        // The URL template's "{size}" placeholder is replaced with the size string from the app
        // settings.
        string url = media.urlTemplate.Replace("{size}",
                GameManager.Instance.appSettings.k_ThumbImageDimensions);
        HTTPRequest request = new HTTPRequest(new Uri(url),
        (req, resp) =>
        {
            GetThumbFromMediaCallback(req, resp, media);
        });

        request.AddHeader("x-api-key", "YOUR_API_KEY");
        request.StreamFragmentSize = 1 * 1024 * 1024; // 1MB
        request.DisableCache = true;
        request.Send();
    }
    #endregion

    /// <summary>
    /// Refills a continent list from a full media list by matching each place's numeric continent
    /// code. It does not lock and runs on the parser thread that owns both lists.
    /// </summary>
    void GetMediaForContinent(E_Continent eContinent, List<DB_MediaData> _mediaForContinent, List<DB_MediaData> _allMedia)
    {
        // Cleared first, so a repeated call does not duplicate entries.
        _mediaForContinent.Clear();

        // America is the only case that matches two codes, 6 and 7. Every other case matches a
        // single code.
        if (eContinent == E_Continent.America)
        {
            foreach (DB_MediaData mediaData in _allMedia)
            {
                if (mediaData.poi.continent == 6 || mediaData.poi.continent == 7)
                {
                    _mediaForContinent.Add(mediaData);
                }
            }
        }
        else
        {
            // An E_Continent value with no case here keeps -1, which matches no place unless a
            // place carries that code.
            int continent = -1;
            switch (eContinent)
            {
                case E_Continent.Europe:
                    continent = 1;
                    break;
                case E_Continent.Asia:
                    continent = 4;
                    break;
                case E_Continent.Australia:
                    continent = 5;
                    break;
                case E_Continent.Africa:
                    continent = 2;
                    break;
            }

            // Keeps the order of the source list.
            foreach (DB_MediaData mediaData in _allMedia)
            {
                if (mediaData.poi.continent == continent)
                {
                    _mediaForContinent.Add(mediaData);
                }
            }
        }
    }

    // Get the place id from a media URL
    string GetIdFromMediaUrl(Uri url)
    {
        // Cuts the 41-character place-API prefix from the front and an
        // AppSettings.k_GuidMediaAPI2-length tail from the end. The URL is assumed to start with
        // that prefix, which is not checked.
        const string originalUrlStart = "https://places-api.example/1.0/en/places/";

        string strId = url.AbsoluteUri;

        // A URL no longer than prefix plus tail leaves no id, so the method logs and returns an
        // empty string.
        if (strId.Length <= originalUrlStart.Length + AppSettings.k_GuidMediaAPI2.Length)
        {
            Debug.LogError("GetIdFromMediaUrl url too short ->" + strId);
            return String.Empty;
        }

        // The kept length is the total length minus the prefix and tail lengths, so the result is
        // at least one character long.
        strId = strId.Substring(originalUrlStart.Length, strId.Length - originalUrlStart.Length - AppSettings.k_GuidMediaAPI2.Length);
        return strId;
    }

    // Get the place id from a detail URL
    string GetIdFromDetailUrl(Uri url)
    {
        // Same 41-character prefix as in GetIdFromMediaUrl, with nothing removed from the end.
        const string originalUrlStart = "https://places-api.example/1.0/en/places/";

        string strId = url.AbsoluteUri;

        // For example, a URL of exactly 41 characters has no id and yields an empty string.
        if (strId.Length <= originalUrlStart.Length)
        {
            Debug.LogError("GetIdFromDetailUrl url too short ->" + strId);
            return String.Empty;
        }
        // For example, ".../places/abc" has length 44, so Substring(41, 3) returns "abc".
        strId = strId.Substring(originalUrlStart.Length, strId.Length - originalUrlStart.Length);

        // return the place ID
        return strId;
    }

    /// <summary>
    /// Returns true when the call should stop. That happens when the status failed or the caller's
    /// extra condition holds, even if the status succeeded.
    /// </summary>
    bool CheckError(DB_Status status, bool condition, string error)
    {
        // Logs the message, then the status message and code. For body-status failures from
        // HandleDB the message is empty.
        if (!status.success || condition)
        {
            Debug.LogError("DB_Manager ->" + error);
            Debug.LogError("DB_Manager -> Error: " + status.message);
            Debug.LogError("DB_Manager -> Error: " + status.code);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Judges a parsed body by its "status_code" field. Any value other than 200 fails, and the
    /// body's code is returned with an empty message.
    /// </summary>
    DB_Status HandleDB(JSONObject obj)
    {
        // A body without "status_code" makes the indexer return null, and reading .i would then
        // throw on the parser thread.
        long statusCode = obj["status_code"].i;
        if (statusCode != 200)
        {
            return new DB_Status(false, (int)statusCode, String.Empty);
        }
        else
        {
            return new DB_Status(true, (int)statusCode, String.Empty);
        }
    }

    //Returns the status of the downloaded content (Finished,Aborted,Error,ConnectionTimeOut, TimedOut)
    DB_Status HandleRequest(HTTPRequest request, HTTPResponse response)
    {
        // Maps the BestHTTP request state to a DB_Status. Only a finished request with a
        // successful response counts as success.
        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                {
                    // A finished request can still carry an unsuccessful HTTP status. That status
                    // code is passed on in the failure.
                    if (!response.IsSuccess)
                    {
                        Debug.LogWarning("DB_Manager -> Request Finished with Status " + response.StatusCode);
                        return new DB_Status(false, response.StatusCode, "Unknown server response.");
                    }
                    Debug.Log("DB_Manager -> Request Finished Successfully!\n" + response.DataAsText);
                    // The success status always reports 200, whatever the actual successful HTTP
                    // code was.
                    return new DB_Status(true, 200, "Request finished successfully");
                }

            // Every connection-level error, including the lack of a network, is reported with code
            // 0 and the no-internet message from AppSettings.
            case HTTPRequestStates.Error:
                {
                    // no internet
                    Debug.LogWarning("DB_Manager -> Request Finished with Error! " +
                                (request.Exception != null ? (request.Exception.Message + "\n" + request.Exception.StackTrace) : "No Exception"));
                    return new DB_Status(false, 0, AppSettings.k_Err_NoInternet);
                }

            case HTTPRequestStates.Aborted:
                {
                    Debug.LogWarning("DB_Manager -> Request Aborted!");
                    return new DB_Status(false, 0, "Request aborted by user.");
                }

            case HTTPRequestStates.ConnectionTimedOut:
                {
                    Debug.LogWarning("DB_Manager -> Connection Timed Out!");
                    return new DB_Status(false, 0, "Connection timed out.");
                }

            case HTTPRequestStates.TimedOut:
                {
                    Debug.LogWarning("DB_Manager -> Processing the request Timed Out!");
                    return new DB_Status(false, 0, "Processing the request Timed Out!");
                }
        }

        // Any state not listed above is reported as a failure.
        return new DB_Status(false, 0, "Unknown server response.");
    }

    /// <summary>
    /// Turns BestHTTP caching off globally and starts clearing its cache. With deleteLocalFiles
    /// true, it also deletes the persistent data folder (only while playing) and the HTTP cache
    /// root folder. The cache entity count is logged before and after.
    /// </summary>
    void CheckCache(bool deleteLocalFiles = false)
    {
        // check Cache size
        int count = BestHTTP.Caching.HTTPCacheService.GetCacheEntityCount();
        Debug.Log(String.Format("DB_Manager -> Objects in cache {0}", count));

        // Disables caching for every request, which matches the per-request DisableCache used in
        // this class.
        BestHTTP.HTTPManager.IsCachingDisabled = true;

        // start to clear
        BestHTTP.Caching.HTTPCacheService.BeginClear();

        // Awake calls this with the default false, so these deletions never run from this class's
        // own call.
        if (deleteLocalFiles)
        {
            DirectoryInfo persistentFolder;
            // Deletes the whole persistent data folder and everything in it recursively.
            if (Application.isPlaying)
            {
                // Clear the whole persistent data path of this app
                persistentFolder = new DirectoryInfo(Application.persistentDataPath);
                persistentFolder.Delete(true);
            }

            // cut the File cache in advance
            var parameter = new BestHTTP.Caching.HTTPCacheMaintananceParams(new TimeSpan(2 /*days*/, 0, 0, 0), 50 * 1024 * 1024);
            BestHTTP.Caching.HTTPCacheService.BeginMaintainence(parameter);

            // Clear the whole root cache folder of this app
            string path = BestHTTP.HTTPManager.GetRootCacheFolder();
            // Recursive delete of the cache root. It runs after maintenance has only been started,
            // not finished.
            DirectoryInfo cacheFolder = new DirectoryInfo(path);
            cacheFolder.Delete(true);
        }

        // Show cache size after all above
        count = BestHTTP.Caching.HTTPCacheService.GetCacheEntityCount();
        Debug.Log(String.Format("DB_Manager -> Objects in cache {0}", count));
    }
}
