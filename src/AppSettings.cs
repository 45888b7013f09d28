/*
 * Static settings shared across the app: endpoint strings for place lists, place media and place
 * details, two local data file names, user-facing message texts, and timing and gallery limits.
 * Most members are consts read as AppSettings.k_..., while pathFilePrefix and the two
 * image-dimension strings are instance fields. Those instance fields are serialized, so an
 * AppSettings value held by a component can change them per scene. MediaPlayer puts
 * k_MediaImageDimensions in place of "{size}" in photo URLs.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class AppSettings
{
	[Header("API")]
	public const string k_GetPlacesAPI_BestOf 		= "https://media.tourhost.example/odi/";
	public const string k_GetPlacesAPI_Destinations = "https://media.tourhost.example/destinations/";
	/// <summary>
	/// Carries a composite-format {0} placeholder that must be filled, for example through
	/// string.Format, before the URL can be requested.
	/// </summary>
	public const string k_GetPoisAPI_DestCity 		= "https://api.placeinfo.example/1.0/en/places/list?parents={0}&tags=360°%20Content&limit=512&no-cache=1"; 
	public const string k_GetPoisAPI_DestAll		= "https://api.placeinfo.example/1.0/en/places/list?levels=city&limit=512&no-cache=1";
	public const string k_GetPoisAPI_DestEurope		= "https://api.placeinfo.example/1.0/en/places/list?levels=city&parents=continent:1&limit=512&no-cache=1";
	/// <summary>
	/// Unlike the other regional lists, its parents value holds two entries joined by "|".
	/// </summary>
	public const string k_GetPoisAPI_DestAmerica	= "https://api.placeinfo.example/1.0/en/places/list?levels=city&parents=continent:6|continent:7&limit=512&no-cache=1";
	public const string k_GetPoisAPI_DestAsia		= "https://api.placeinfo.example/1.0/en/places/list?levels=city&parents=continent:4&limit=512&no-cache=1";
	public const string k_GetPoisAPI_DestAustralia	= "https://api.placeinfo.example/1.0/en/places/list?levels=city&parents=continent:5&limit=512&no-cache=1";
	public const string k_GetPoisAPI_DestAfrica		= "https://api.placeinfo.example/1.0/en/places/list?levels=city&parents=continent:2&limit=512&no-cache=1";

	/// <summary>
	/// Ends with "places/" while k_GuidMediaAPI2 starts with "/media", so a path segment has to go
	/// between them when they are joined.
	/// </summary>
	public const string k_GuidMediaAPI1 			= "https://api.placeinfo.example/1.0/en/places/";
	public const string k_GuidMediaAPI2 			= "/media";

	/// <summary>
	/// Holds the same base string as k_GuidMediaAPI1; only the constant name differs.
	/// </summary>
	public const string k_GuidDetailAPI 			= "https://api.placeinfo.example/1.0/en/places/";

	public const float 	k_BasicTimePeriod			= 0.5f;
	public const int 	k_MaxGalleryCount 			= 9;
	/// <summary>
	/// Suffix string, kept separate from the media dimension fields below.
	/// </summary>
	public const string k_ThumbPostFix				= "_thmb";

	
	/// <summary>
	/// Bare file names with no directory, so the code that reads or writes them decides where they
	/// live.
	/// </summary>
	public const string k_FavDataPath 				= "favorites.dat";
	public const string k_DownloadsDataPath			= "downloads.dat";

	[Header("IO")]
	public string 		pathFilePrefix				= "jar:file://";				// Use on Android.

	[Header("Strings")]
	public const string k_BestOfVideoSuffix			= "One Day In";
	public const string k_BestOfPhotoSuffix 		= "Photo From";
	public const string k_ComingSoon 				= "";
	public const string k_Err_Empty 				= "Nothing here. Try another category and come back later.";
	/// <summary>
	/// The embedded \r\n splits the message over two lines in a UI Text.
	/// </summary>
	public const string k_Err_NoDownloadsVideo 		= "You have no items in the video section.\r\nDownload videos you would like to see offline.";
	public const string k_Err_NoDownloadsPhoto 		= "You have no items in the photo section.\r\nDownload photos you would like to see offline.";
	public const string k_Err_NoFavouritesVideo		= "You have no favorites in the video section.";
	public const string k_Err_NoFavouritesPhoto 	= "You have no favorites in the photo section.";
	/// <summary>
	/// Shown by InternetConnectionCheck when reachability is NotReachable.
	/// </summary>
	public const string k_Err_NoInternet 			= "There is no internet connection. Please connect to\r\n the internet or go to the „My Downloads“ section.";
	public const string k_Err_ConTimeOut			= "Connection time out.";
	public const string k_Err_UserAbort				= "Aborted by user.";
	public const string k_Err_DownloadMovie 		= "Error while downloading movie.";
	/// <summary>
	/// Shown by InternetConnectionCheck when the connection goes over carrier data.
	/// </summary>
	public const string k_Err_CellInternetConnection = "Warning: This application might use a significant amount of data. It is recommended to use a WiFi connection.";


	[Header("Others")]
	public string k_ThumbImageDimensions			= "240x240nc";
	/// <summary>
	/// DownloadFromRemote puts this value in place of the "{size}" token in photo URLs before
	/// sending the request.
	/// </summary>
	public string k_MediaImageDimensions			= "fullsize";
}
