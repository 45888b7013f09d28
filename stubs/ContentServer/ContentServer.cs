// Stand-in for the place and media web API, which cannot be had here: a small HTTP server on 127.0.0.1 that serves
// the API's answers and media from its data folder. A path is served from the file of that name, or of that name
// plus ".json" ("index.json" for a folder); anything else gives 404 with {"status_code":404}. Files are sent in
// pieces of 16 KB, 0.2 s apart, as a slow network delivers them: a file of one piece
// (an answer, a thumbnail, a small photo) comes at once.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public static class ContentServer
{
	const int ChunkSize = 16 * 1024;
	const int ChunkPauseMs = 200;

	/// <summary>Starts serving the data folder on a free port of 127.0.0.1 and returns the server's address.</summary>
	public static string Start(string dataFolder = null)
	{
		dataFolder = dataFolder ?? Path.Combine(AppContext.BaseDirectory, "ContentServer", "data");
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		string address = "http://127.0.0.1:" + port + "/";
		var listener = new HttpListener();
		listener.Prefixes.Add(address);
		listener.Start();
		new Thread(() =>
		{
			while (listener.IsListening)
			{
				HttpListenerContext context = listener.GetContext();
				new Thread(() => Serve(context, dataFolder)) { IsBackground = true }.Start();
			}
		}) { IsBackground = true }.Start();
		return address.TrimEnd('/');
	}

	static void Serve(HttpListenerContext context, string dataFolder)
	{
		try
		{
			string relative = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
			string path = Path.GetFullPath(Path.Combine(dataFolder, relative.EndsWith("/") || relative == "" ? relative + "index.json" : relative));
			if (!File.Exists(path)) path += ".json";
			bool found = path.StartsWith(Path.GetFullPath(dataFolder)) && File.Exists(path);
			byte[] body = found ? File.ReadAllBytes(path) : System.Text.Encoding.UTF8.GetBytes("{\"status_code\":404}");
			context.Response.StatusCode = found ? 200 : 404;
			context.Response.ContentType = path.EndsWith(".json") ? "application/json" : "application/octet-stream";
			context.Response.ContentLength64 = body.Length;
			for (int offset = 0; offset < body.Length; offset += ChunkSize)
			{
				context.Response.OutputStream.Write(body, offset, Math.Min(ChunkSize, body.Length - offset));
				context.Response.OutputStream.Flush();
				if (offset + ChunkSize < body.Length) Thread.Sleep(ChunkPauseMs);
			}
			context.Response.Close();
		}
		catch (Exception)
		{
			context.Response.Abort();
		}
	}
}
