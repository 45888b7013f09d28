/*
 * Data records for points of interest, their media items, downloads in progress, and saved media.
 * Each DB_MediaData points to its DB_Poi. DB_SavedData flattens one media item and its poi fields
 * into a single serializable record. DB_DownloadData pairs a media item with its HTTP request,
 * output file stream and a finished flag. Fields that are filled in later start as null, false or
 * an empty list in the constructors.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using BestHTTP;

public struct DB_Status {
    public bool success;
    public int code;
    public string message;

    public DB_Status(bool _success, int _code, string _message) {
        success = _success;
        code = _code;
        message = _message;
    }
}
[Serializable]
public class DB_SavedMediaData {
    /// <summary>
    /// Created at declaration, so a new container holds an empty list rather than null.
    /// </summary>
    public List<DB_SavedData> savedList = new List<DB_SavedData>();
}
[Serializable]
public class DB_SavedData {

    public string id_poi;
    public string name_poi;
    public string name_suffix_poi;
    public string city_poi;
    public int continent_poi;
    public bool bestOf_poi;
    public E_MediaType mt;
    public string url;
    public string urlTemplate;
    public string title;
    public string guid;
    public byte[] thumbData;

    /// <summary>
    /// Reads md.poi's fields directly, so md.poi must be non-null. thumbData copies the array
    /// reference, not the bytes.
    /// </summary>
    public DB_SavedData(DB_MediaData md) {
        this.id_poi = md.poi.id;
        this.name_poi = md.poi.name;
        this.name_suffix_poi = md.poi.name_suffix;
        this.city_poi = md.poi.city;
        this.continent_poi = md.poi.continent;
        this.bestOf_poi = md.poi.bestOf;
        this.mt = md.mediaType;
        this.url = md.url;
        this.urlTemplate = md.urlTemplate;
        this.title = md.title;
        this.guid = md.guid;
        this.thumbData = md.thumbData;
    }
}
[Serializable]
public class DB_DownloadData {

    public DB_MediaData media;
    public HTTPRequest request;
    public FileStream file;
    public bool finished;

    /// <summary>
    /// The request and the file stream start as null, and finished starts as false, until a
    /// download is set up for this media.
    /// </summary>
    public DB_DownloadData(DB_MediaData md) {
        this.media = md;
        this.request = null;
        this.file = null;
        this.finished = false;
    }
}
[Serializable]
public class DB_Poi {

    public string id;
    public string name;
    public string name_suffix;
    public bool bestOf;
    public string city;
    public int continent;
    public string description;
    /// <summary>
    /// Both responses start as null in the constructor.
    /// </summary>
    public HTTPResponse responseMediaData;
    public HTTPResponse responseDetailData;

    /// <summary>
    /// Starts as false with an empty listDescPages, so callers can add pages without a null check.
    /// </summary>
    public bool descSet;
    public List<string> listDescPages;

    public DB_Poi(string _id, string _name, string _name_suffix, string _city, int _continent, bool _bestOf) {
        this.id = _id;
        this.name = _name;
        this.name_suffix = _name_suffix;
        this.continent = _continent;
        this.city = _city;
        this.description = null;
        this.bestOf = _bestOf;
        this.responseMediaData = null;
        this.responseDetailData = null;
        this.descSet = false;
        this.listDescPages = new List<string>();
    }
}
[Serializable]
public class DB_MediaData {
    public E_MediaType mediaType;
    public string url;
    public string urlTemplate;
    public string title;
    public string guid;
    public DB_Poi poi;
    /// <summary>
    /// Set to null by the constructor, and DB_SavedData copies whatever it holds when a save is
    /// made.
    /// </summary>
    public byte[] thumbData;

    public DB_MediaData(E_MediaType _mt, string _url, string _urlTemplate, string _title, string _guid, DB_Poi _poi) {
        mediaType = _mt;
        url = _url;
        urlTemplate = _urlTemplate;
        title = _title;
        guid = _guid;
        poi = _poi;
        thumbData = null;
    }
}
