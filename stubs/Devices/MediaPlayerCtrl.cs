// Stand-in for the video player plug-in (a device). Nothing is decoded: READY after Load, PLAYING moves the seek
// position on with time, END after Length seconds, ERROR for a local file that is not there. A stream from the
// network first buffers for BufferSeconds, its position standing still.
using System;
using System.IO;
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
	public enum MEDIAPLAYER_STATE { NOT_READY, READY, END, PLAYING, PAUSED, STOPPED, ERROR }

	public float Length = 10f;
	public float BufferSeconds = 2f;
	public string Url { get; private set; }
	MEDIAPLAYER_STATE _state = MEDIAPLAYER_STATE.NOT_READY;
	float _position, _buffered;

	public void Load(string url)
	{
		Url = url;
		_position = 0;
		Uri uri = new Uri(url);
		_buffered = uri.IsFile ? BufferSeconds : 0;
		_state = uri.IsFile && !File.Exists(uri.LocalPath) ? MEDIAPLAYER_STATE.ERROR : MEDIAPLAYER_STATE.READY;
	}

	public void Play()
	{
		if (_state == MEDIAPLAYER_STATE.READY || _state == MEDIAPLAYER_STATE.PAUSED || _state == MEDIAPLAYER_STATE.STOPPED)
			_state = MEDIAPLAYER_STATE.PLAYING;
	}

	public void Pause() { if (_state == MEDIAPLAYER_STATE.PLAYING) _state = MEDIAPLAYER_STATE.PAUSED; }

	public void Stop()
	{
		if (_state != MEDIAPLAYER_STATE.NOT_READY && _state != MEDIAPLAYER_STATE.ERROR) _state = MEDIAPLAYER_STATE.STOPPED;
		_position = 0;
	}

	public void UnLoad()
	{
		Url = null;
		_state = MEDIAPLAYER_STATE.NOT_READY;
	}

	public MEDIAPLAYER_STATE GetCurrentState() { return _state; }
	public int GetSeekPosition() { return (int)(_position * 1000); }

	void Update()
	{
		if (_state != MEDIAPLAYER_STATE.PLAYING) return;
		if (_buffered < BufferSeconds) { _buffered += Time.deltaTime; return; }
		_position += Time.deltaTime;
		if (_position >= Length) { _position = Length; _state = MEDIAPLAYER_STATE.END; }
	}
}
