// Stand-in for BestHTTP: real HTTP requests (HttpClient) on a background thread, and file:// reads, whose
// callbacks and progress reports run on the main thread from a hidden component's Update, as BestHTTP does.
// Setting: the environment variable CONTENT_SERVER (such as http://127.0.0.1:5000) takes the place of the scheme,
// host and port of every http(s) request; path and query stay. No request leaves this machine.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
	public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
	public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, int downloaded, int downloadLength);

	public class HTTPRequest
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
		readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		readonly CancellationTokenSource cancel = new CancellationTokenSource();

		public Uri Uri { get; private set; }
		public OnRequestFinishedDelegate Callback;
		public OnDownloadProgressDelegate OnProgress;
		public HTTPRequestStates State { get; private set; }
		public HTTPResponse Response { get; private set; }
		public Exception Exception { get; private set; }
		public bool DisableCache;
		public bool UseStreaming;
		public int StreamFragmentSize = 4 * 1024;
		public int Priority;

		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
		{
			Uri = uri;
			Callback = callback;
		}

		public void AddHeader(string name, string value) { headers[name] = value; }

		public HTTPRequest Send()
		{
			State = HTTPRequestStates.Processing;
			HTTPManager.Setup();
			int generation = Engine.Generation;
			Task.Run(() => Run(generation));
			return this;
		}

		public void Abort()
		{
			if (State >= HTTPRequestStates.Finished) return;
			State = HTTPRequestStates.Aborted;
			cancel.Cancel();
			HTTPUpdateDelegator.Post(Engine.Generation, () => Callback?.Invoke(this, Response));
		}

		/// <summary>Runs on the main thread unless the request was aborted meanwhile.</summary>
		void Post(int generation, Action action)
		{
			HTTPUpdateDelegator.Post(generation, () => { if (State != HTTPRequestStates.Aborted) action(); });
		}

		void Finish(int generation, HTTPRequestStates state, Exception e = null)
		{
			Post(generation, () =>
			{
				State = state;
				Exception = e;
				Response?.EndStreaming();
				Callback?.Invoke(this, Response);
			});
		}

		async Task Run(int generation)
		{
			try
			{
				if (Uri.IsFile)
				{
					Response = new HTTPResponse(await File.ReadAllBytesAsync(Uri.LocalPath, cancel.Token));
					Finish(generation, HTTPRequestStates.Finished);
					return;
				}
				var message = new HttpRequestMessage(HttpMethod.Get, HTTPManager.Redirect(Uri));
				foreach (var h in headers) message.Headers.TryAddWithoutValidation(h.Key, h.Value);
				using (HttpResponseMessage answer = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
				using (Stream body = await answer.Content.ReadAsStreamAsync(cancel.Token))
				{
					var response = new HTTPResponse(null) { StatusCode = (int)answer.StatusCode };
					Response = response;
					int length = (int)(answer.Content.Headers.ContentLength ?? 0), downloaded = 0, read;
					var all = new MemoryStream();
					var fragment = new MemoryStream();
					var buffer = new byte[8 * 1024];
					while ((read = await body.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0)
					{
						downloaded += read;
						int done = downloaded, total = Math.Max(length, downloaded);
						Post(generation, () => OnProgress?.Invoke(this, done, total));
						(UseStreaming ? fragment : all).Write(buffer, 0, read);
						if (UseStreaming && fragment.Length >= StreamFragmentSize)
						{
							response.AddFragment(fragment.ToArray());
							fragment.SetLength(0);
							Post(generation, () => Callback?.Invoke(this, response));
						}
					}
					if (UseStreaming && fragment.Length > 0) response.AddFragment(fragment.ToArray());
					if (!UseStreaming) response.Data = all.ToArray();
				}
				Finish(generation, HTTPRequestStates.Finished);
			}
			catch (OperationCanceledException e)
			{
				if (!cancel.IsCancellationRequested) Finish(generation, HTTPRequestStates.TimedOut, e);
			}
			catch (Exception e)
			{
				Finish(generation, HTTPRequestStates.Error, e);
			}
		}
	}

	public class HTTPResponse
	{
		readonly List<byte[]> fragments = new List<byte[]>();
		public byte[] Data { get; internal set; }
		public bool IsStreamingFinished { get; private set; }
		/// <summary>The HTTP status code; 200 for a file read.</summary>
		public int StatusCode { get; internal set; } = 200;
		public bool IsSuccess { get { return StatusCode >= 200 && StatusCode < 300; } }

		internal HTTPResponse(byte[] data) { Data = data; }

		public string DataAsText { get { return Data == null ? string.Empty : Encoding.UTF8.GetString(Data); } }

		/// <summary>The data decoded as an image; null when it is none.</summary>
		public Texture2D DataAsTexture2D
		{
			get
			{
				var tex = new Texture2D(0, 0);
				return Data != null && tex.LoadImage(Data) ? tex : null;
			}
		}

		internal void AddFragment(byte[] fragment) { lock (fragments) fragments.Add(fragment); }
		internal void EndStreaming() { IsStreamingFinished = true; }

		/// <summary>The fragments received since the last call, or null.</summary>
		public List<byte[]> GetStreamedFragments()
		{
			lock (fragments)
			{
				if (fragments.Count == 0) return null;
				var list = new List<byte[]>(fragments);
				fragments.Clear();
				return list;
			}
		}
	}

	public static class HTTPManager
	{
		public static bool KeepAliveDefaultValue { get; set; }
		public static byte MaxConnectionPerServer { get; set; }
		public static bool IsCachingDisabled { get; set; }

		public static void Setup() { HTTPUpdateDelegator.CheckInstance(); }
		public static string GetRootCacheFolder() { return Path.Combine(Application.persistentDataPath, "HTTPCache"); }

		internal static Uri Redirect(Uri uri)
		{
			string server = Environment.GetEnvironmentVariable("CONTENT_SERVER");
			return string.IsNullOrEmpty(server) ? uri : new Uri(new Uri(server), uri.PathAndQuery);
		}
	}

	class HTTPUpdateDelegator : MonoBehaviour
	{
		static readonly ConcurrentQueue<KeyValuePair<int, Action>> queue = new ConcurrentQueue<KeyValuePair<int, Action>>();
		static HTTPUpdateDelegator instance;

		internal static void CheckInstance()
		{
			if (instance != null) return;
			var go = new GameObject("[HTTP Update Delegator]");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<HTTPUpdateDelegator>();
		}

		internal static void Post(int generation, Action action) { queue.Enqueue(new KeyValuePair<int, Action>(generation, action)); }

		void Update()
		{
			int count = queue.Count;
			while (count-- > 0 && queue.TryDequeue(out var item))
			{
				if (item.Key != Engine.Generation) continue;
				try { item.Value(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}
	}
}

namespace BestHTTP.Caching
{
	public sealed class HTTPCacheMaintananceParams
	{
		public TimeSpan DeleteOlder { get; private set; }
		public ulong MaxCacheSize { get; private set; }
		public HTTPCacheMaintananceParams(TimeSpan deleteOlder, ulong maxCacheSize) { DeleteOlder = deleteOlder; MaxCacheSize = maxCacheSize; }
	}

	/// <summary>The cache is the files in HTTPManager.GetRootCacheFolder().</summary>
	public static class HTTPCacheService
	{
		static FileInfo[] Entries()
		{
			var dir = new DirectoryInfo(HTTPManager.GetRootCacheFolder());
			return dir.Exists ? dir.GetFiles("*", SearchOption.AllDirectories) : new FileInfo[0];
		}

		public static int GetCacheEntityCount() { return Entries().Length; }

		public static void BeginClear() { foreach (FileInfo f in Entries()) f.Delete(); }

		public static void BeginMaintainence(HTTPCacheMaintananceParams parameters)
		{
			foreach (FileInfo f in Entries())
				if (DateTime.UtcNow - f.LastWriteTimeUtc > parameters.DeleteOlder) f.Delete();
		}
	}
}
