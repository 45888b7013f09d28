/*
 * Runs the app through the App harness and checks its favourites and downloads from the user's
 * side. It presses gallery icons, clicks menu objects and waits with Until for the scene to
 * change, then reads the results from the Scene lists, the sprites and texts of scene objects, and
 * the files in the data path. Tests that check persistence keep the data path from a first App and
 * pass it to a second App, so the restarted app reads what the first one saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static App;

public class LibraryTests
{
	/// <summary>
	/// Reads the sprite currently shown by the Image at a scene path, so tests can compare it with
	/// the sprite fields a button keeps for each state.
	/// </summary>
	static Sprite Sprite(string path) { return Get<Image>(path).sprite; }
	/// <summary>
	/// Reads the status panel text of gallery slot i; for example, Status(8) reads
	/// "Menu/Gallery8/statusPanel".
	/// </summary>
	static string Status(int i) { return Text("Menu/Gallery" + i + "/statusPanel"); }

	[Fact]
	public void FavouritesToggleFromEveryButtonAreSavedAndListedByTypeAfterARestart()
	{
		string data;
		using (var app = new App())
		{
			data = app.DataPath;
			var vienna = Button(0).MediaData;
			// The heart icon toggles: the first press favourites Vienna and shows the selected
			// sprite, and the second press clears it and shows the normal sprite again.
			app.Press(0, "favIco");
			Assert.True(Scene.CheckIfFavorited(vienna));
			Assert.Equal(Field<Sprite>(Button(0), "_favSelected"), Sprite("Menu/Gallery0/favIco"));
			app.Press(0, "favIco");
			Assert.False(Scene.CheckIfFavorited(vienna));
			Assert.Equal(Field<Sprite>(Button(0), "_favNormal"), Sprite("Menu/Gallery0/favIco"));

			app.Press(1, "infoIco");
			// The detail menu's favourite button can only be clicked once its collider is enabled,
			// so the test waits for that first.
			Assert.True(app.Until(() => Get<Collider>("Menu/Gallery1/detailMenuHolder/favButton").enabled));
			app.Click("Menu/Gallery1/detailMenuHolder/favButton");
			Assert.True(Scene.CheckIfFavorited(Button(1).MediaData));
			Assert.Equal(Field<Sprite>(Button(1), "_favDetailSelected"), Sprite("Menu/Gallery1/detailMenuHolder/favButton"));
			app.Click("Menu/Gallery1/detailMenuHolder/backButton");
			// Gallery2's scale is checked as well as the style, because Play(2) needs the
			// thumbnails fully back in place.
			Assert.True(app.Until(() => Button(1).CurrentGalleryStyle == E_GalleryStyle.Thumb && Find("Menu/Gallery2").transform.localScale.x > 0.99f));

			app.Play(2);
			Sprite[] hearts = Field<Sprite[]>(Get<FavoriteDetailMenuItem>("Menu/addToFavButton"), "_sprites");
			Assert.True(app.Until(() => Get<Collider>("Menu/addToFavButton").enabled));
			Assert.Equal(hearts[0], Sprite("Menu/addToFavButton"));
			app.Click("Menu/addToFavButton");
			Assert.True(Scene.CheckIfFavorited(Scene.CurrentMediaData));
			Assert.Equal(hearts[1], Sprite("Menu/addToFavButton"));
			app.Click("Menu/addToFavButton");
			Assert.Equal(hearts[0], Sprite("Menu/addToFavButton"));
			// This is the third click, so the played item ends up favourited and is listed after
			// the restart.
			app.Click("Menu/addToFavButton");

			app.Run("net none");
			app.Wait(1);
			// Favouriting still works with the network set to none, and it writes favorites.dat at
			// once.
			Scene.MarkAsFavorite(Get<GalleryInteractiveButton>("Menu/History0").MediaData);
			Assert.True(Scene.CheckIfFavorited(Get<GalleryInteractiveButton>("Menu/History0").MediaData));
			Assert.True(File.Exists(Path.Combine(data, "favorites.dat")));
		}
		using (var app = new App(data))
		{
			Assert.True(app.Logged("Favorited list exists"));
			app.Click("Menu/menuFavourites");
			// Vienna was turned off again, so the first three slots show Paris and Rome and then
			// an empty slot.
			Assert.True(app.Until(() => Titles().Take(3).SequenceEqual(new[] { "Paris", "Rome", "" })));
			app.Click("Menu/menuPhoto");
			// None of the saved favourites is a photo, so the Photo filter shows the
			// no-favourite-photos message and lists no items.
			Assert.True(app.Until(() => Text("Menu/textMessage") == AppSettings.k_Err_NoFavouritesPhoto && Items().Count == 0));
		}
	}

	[Fact]
	public void DownloadsStreamToTheDeviceAndAreRestoredWhileTheirFileIsThere()
	{
		string data;
		using (var app = new App())
		{
			data = app.DataPath;
			app.Press(0, "downloadIco");
			// While the download streams, the label shows a whole number followed by " % "; once
			// it has saved, the label is empty.
			Assert.True(app.Until(() => System.Text.RegularExpressions.Regex.IsMatch(Text("Menu/Gallery0/percentageLabel"), @"^\d+ % $")));
			Assert.True(app.Until(() => Status(0) == "Saved successfully."));
			Assert.Equal("", Text("Menu/Gallery0/percentageLabel"));
			// The test expects this exact byte length for the saved file.
			Assert.Equal(300 * 1024 + 12, new FileInfo(Path.Combine(data, "vienna.mp4")).Length);
			Assert.Equal(Field<Sprite>(Button(0), "_downloadSelected"), Sprite("Menu/Gallery0/downloadIco"));
			Assert.True(app.Logged("vienna.mp4 saved to"));
			app.Press(1, "downloadIco");
			Assert.True(app.Until(() => Status(1) == "Saved successfully."));
			Assert.True(File.Exists(Path.Combine(data, "downloads.dat")));
		}
		// Deleting paris.mp4 between runs checks that a download is restored only while its file
		// exists.
		File.Delete(Path.Combine(data, "paris.mp4"));
		using (var app = new App(data))
		{
			app.Run("net none");
			app.Wait(1);
			Assert.True(app.Logged("Download: = Vienna") && !app.Logged("Download: = Paris"));
			app.Click("Menu/menuDownloads");
			// The Downloads view fills nine slots: Vienna and then eight empty ones.
			Assert.True(app.Until(() => Titles().SequenceEqual(new[] { "Vienna" }.Concat(Enumerable.Repeat("", 8)))));
			app.Run("over Menu/Gallery0");
			app.Wait(1);
			Assert.True(Get<Collider>("Menu/Gallery0/playIco").enabled);
			// Hovering over a downloaded item enables only its play icon.
			Assert.False(Get<Collider>("Menu/Gallery0/favIco").enabled || Get<Collider>("Menu/Gallery0/downloadIco").enabled);
			app.Click("Menu/Gallery0/playIco");
			Assert.True(app.Until(() => GameManager.Instance.videoPlayerCtrl.Url == "file://" + Path.Combine(data, "vienna.mp4")));
		}
	}

	[Fact]
	public void AFailedDownloadSaysWhyLeavesNoFileAndCanBeRetriedAndARemovedOneGoes()
	{
		using var app = new App();
		app.Click("Menu/menuPhoto");
		// With the Photo filter on, slot 8 holds Bangkok. The test waits until that slot is fully
		// scaled up before pressing its icon.
		Assert.True(app.Until(() => Titles()[8] == "Bangkok" && Find("Menu/Gallery8").transform.localScale.x > 0.99f));
		app.Press(8, "downloadIco");
		Assert.True(app.Until(() => Status(8) == AppSettings.k_Err_DownloadMovie), "the server has no such photo");
		Assert.False(File.Exists(Path.Combine(app.DataPath, "bangkok_p.png")));
		Assert.False(Scene.downloadsMap.ContainsKey(Button(8).MediaData.guid));

		string server = Environment.GetEnvironmentVariable("CONTENT_SERVER");
		// Binding to port 0 gets a free loopback port, and stopping the listener at once leaves
		// nothing listening there. A connection to that port then fails, and the app reports it as
		// no internet.
		var closed = new TcpListener(IPAddress.Loopback, 0);
		closed.Start();
		int port = ((IPEndPoint)closed.LocalEndpoint).Port;
		closed.Stop();
		Environment.SetEnvironmentVariable("CONTENT_SERVER", "http://127.0.0.1:" + port);
		app.Press(0, "downloadIco");
		Assert.True(app.Until(() => Status(0) == AppSettings.k_Err_NoInternet));
		Assert.False(File.Exists(Path.Combine(app.DataPath, "vienna_p.png")));
		Assert.False(Scene.downloadsMap.ContainsKey(Button(0).MediaData.guid));

		Environment.SetEnvironmentVariable("CONTENT_SERVER", server);
		app.Press(0, "downloadIco");
		Assert.True(app.Until(() => Status(0) == "Saved successfully."));
		// Marking an item that is already downloaded removes it again: it is taken off the
		// downloaded list and its file is deleted.
		Scene.MarkAsDownload(Button(0).MediaData);
		Assert.False(Scene.CheckIfDownloaded(Button(0).MediaData));
		Assert.False(File.Exists(Path.Combine(app.DataPath, "vienna_p.png")));
	}

	[Fact]
	public void ASecondClickAbortsARunningDownload()
	{
		using var app = new App();
		app.Press(0, "downloadIco");
		// The second press must come while the percentage label is non-empty, so that a download
		// is still running when it lands.
		Assert.True(app.Until(() => Text("Menu/Gallery0/percentageLabel") != ""));
		app.Press(0, "downloadIco");
		Assert.True(app.Until(() => Status(0) == AppSettings.k_Err_UserAbort));
		// An aborted download leaves no partial file and no entry in downloadsMap.
		Assert.False(File.Exists(Path.Combine(app.DataPath, "vienna.mp4")));
		Assert.False(Scene.downloadsMap.ContainsKey(Button(0).MediaData.guid));
	}
}
