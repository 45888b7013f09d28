/*
 * Full-screen tests play a gallery item, then check the sphere's texture, the video player and the
 * menu objects while next, previous, back and the slideshow button move through the items.
 * ShowPhotos switches the gallery to photos and waits for Settled, so later presses hit tiles at
 * full size. A file written into the App's data path makes the app take that item from the device
 * instead of the server.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static App;

public class FullScreenTests
{
	static MediaPlayerCtrl Video { get { return GameManager.Instance.videoPlayerCtrl; } }

	static void ShowPhotos(App app)
	{
		app.Click("Menu/menuPhoto");
		Assert.True(app.Until(() => Items().All(m => m.mediaType == E_MediaType.Photo) && Titles().All(t => t != "") && Settled()));
	}

	/// <summary>The gallery's show animation is over.</summary>
	static bool Settled() { return Enumerable.Range(0, 9).All(i => Find("Menu/Gallery" + i).transform.localScale.x > 0.99f); }

	[Fact]
	public void APhotoIsFetchedScaledToTheTextureLimitOrReadFromTheDeviceOntoTheSphere()
	{
		using var app = new App();
		// A copy of Rome's served photo goes into the data path, so Rome is later read from the
		// device, as its log line shows.
		File.Copy(Path.Combine(System.AppContext.BaseDirectory, "ContentServer/data/media/240x240nc/rome_p.png"), Path.Combine(app.DataPath, "rome_p.png"));
		ShowPhotos(app);
		app.Play(1);
		// The second photo is downloaded at 64 by 32, and the log reports both the progress and
		// the completion.
		Assert.True(app.Until(() => SphereTexture.width == 64 && SphereTexture.height == 32));
		Assert.True(app.Logged("Downloaded Photo: 100.00%") && app.Logged("Downloaded from remote completed"));
		Assert.Equal("Loading...", Text("Menu/bufferSpinner/loadingText"));
		app.Click("Menu/nextButton");
		// Next shows Rome from the device at the copied file's size of 24 by 16.
		Assert.True(app.Until(() => SphereTexture.width == 24 && SphereTexture.height == 16 && Text("Menu/fullScreenTitle") == "Rome"));
		Assert.True(app.Logged("File rome_p.png exists on device"));
		var player = GameManager.Instance.mediaPlayer;
		// Reading Rome again and aborting at once must still clear the waiting flag and hide the
		// spinner.
		player.DisplayImage(Scene.CurrentMediaData.urlTemplate);
		player.AbortRequest();
		Assert.True(app.Until(() => !player.WaitingForDownload && !Find("Menu/bufferSpinner").activeSelf), "an aborted read from the device ends");
		app.Click("Menu/previousButton");
		app.Click("Menu/previousButton");
		Assert.True(app.Until(() => SphereTexture.width == 64 && Text("Menu/fullScreenTitle") == "Vienna"));
		app.Click("Menu/backButton");
		Assert.True(app.Until(() => Scene.SceneState == E_SceneState.Default && Find("Menu/Gallery7").transform.localScale.x > 0.99f));
		app.Wait(1);
		app.Play(7);
		// Item 7's photo is scaled so that its width meets the 4096 texture limit the App sets,
		// which gives a height of 81.
		Assert.True(app.Until(() => SphereTexture.width == 4096 && SphereTexture.height == 81));
		app.Click("Menu/nextButton");
		// Item 8 yields no texture; this is logged and the sphere keeps its default texture.
		Assert.True(app.Until(() => app.Logged("Null texture") && SphereTexture.name == "defaultTexture"));
	}

	[Fact]
	public void AVideoStreamsInTheDevicesQualityWithASpinnerWhileStalledOrPlaysTheDownloadedFile()
	{
		using var app = new App();
		app.Play(0);
		Assert.True(app.Until(() => Video.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING));
		// With the 4096 limit the 1080p stream is chosen; after the limit is lowered to 2048, the
		// next item comes in 720p.
		Assert.Equal("https://cdn.tourhost.example/media/1080p/vienna.mp4", Video.Url);
		// The spinner shows while the stream is stalled and hides once the playback position has
		// moved.
		Assert.True(app.Until(() => Find("Menu/bufferSpinner").activeSelf));
		Assert.True(app.Until(() => !Find("Menu/bufferSpinner").activeSelf && Video.GetSeekPosition() > 0));
		SystemInfo.maxTextureSize = 2048;
		app.Click("Menu/nextButton");
		Assert.True(app.Until(() => Video.Url == "https://cdn.tourhost.example/media/720p/paris.mp4" && Get<Collider>("Menu/nextButton").enabled));
		// A file named after the item in the data path is played through a file URL instead of the
		// stream.
		File.WriteAllText(Path.Combine(app.DataPath, "rome.mp4"), "video");
		app.Click("Menu/nextButton");
		Assert.True(app.Until(() => Video.Url == "file://" + Path.Combine(app.DataPath, "rome.mp4") && Video.GetSeekPosition() > 0));
	}

	[Fact]
	public void FullScreenShowsTheTitleWrapsThroughTheGalleryAndBackFadesToTheMenus()
	{
		using var app = new App();
		ShowPhotos(app);
		app.Play(0);
		// The title fades in while the tiles shrink to zero and the menu labels turn transparent.
		Assert.True(app.Until(() => Text("Menu/fullScreenTitle") == "Vienna" && Get<UnityEngine.UI.Text>("Menu/fullScreenTitle").color.a > 0.99f));
		Assert.True(Find("Menu/Gallery0").transform.localScale.x < 0.01f && Get<UnityEngine.UI.Text>("Menu/menuBestOf/label").color.a < 0.01f);
		Assert.True(app.Until(() => Find("Architecture0").GetComponent<SpriteRenderer>().sharedMaterial.color.a == 0f));
		app.Click("Menu/previousButton");
		// Previous from the first photo wraps to the last one, Marrakesh, and next wraps back to
		// Vienna.
		Assert.True(app.Until(() => Text("Menu/fullScreenTitle") == "Marrakesh"));
		app.Click("Menu/nextButton");
		Assert.True(app.Until(() => Text("Menu/fullScreenTitle") == "Vienna"));
		app.Click("Menu/backButton");
		// Back waits until the fade has cleared and the tiles are full size; the photo type stays
		// chosen and the sphere is back on its default texture.
		Assert.True(app.Until(() => Scene.SceneState == E_SceneState.Default && GameManager.Instance.camFade.Alpha == 0f
			&& Find("Menu/Gallery0").transform.localScale.x > 0.99f && Get<MenuIco>("Menu/menuPhoto").IsActive));
		Assert.Equal("defaultTexture", SphereTexture.name);
	}

	[Fact]
	public void NextAndPreviousDoNothingForAHistoryItemShownOverAnEmptyGallery()
	{
		using var app = new App();
		// Playing and leaving an item puts it into the history, so favourites show it in the
		// history row while the gallery itself is empty.
		app.Play(0);
		app.Click("Menu/backButton");
		Assert.True(app.Until(() => Scene.SceneState == E_SceneState.Default && Get<Collider>("Menu/menuFavourites").enabled));
		app.Click("Menu/menuFavourites");
		Assert.True(app.Until(() => Get<Collider>("Menu/History0").enabled && Items().Count == 0));
		app.Run("over Menu/History0");
		app.Wait(0.1f);
		app.Click("Menu/History0/playIco");
		Assert.True(app.Until(() => Scene.SceneState == E_SceneState.FullScreen && Get<Collider>("Menu/nextButton").enabled));
		// With no gallery list to move through, next and previous both keep Vienna.
		app.Click("Menu/nextButton");
		app.Click("Menu/previousButton");
		Assert.Equal("Vienna", Scene.CurrentMediaData.title);
	}

	[Fact]
	public void TheSlideshowAdvancesPhotosAfterTheCountdownAndPausesVideos()
	{
		using var app = new App();
		ShowPhotos(app);
		app.Play(0);
		// Run, not Click, so the countdown is timed from the press without the click's pause.
		app.Run("click Menu/slideShowButton");
		Assert.True(app.Until(() => Text("Menu/fullScreenTitle") == "Paris"));
		float shown = Time.time;
		Assert.True(app.Until(() => Text("Menu/fullScreenTitle") == "Rome"));
		// The next photo follows the previous change after roughly four to six seconds.
		Assert.InRange(Time.time - shown, 3.9f, 6f);
		app.Click("Menu/slideShowButton");
		// A second press stops the slideshow: six seconds later Rome is still shown.
		Assert.False(Scene.SlideShow);
		app.Wait(6);
		Assert.Equal("Rome", Text("Menu/fullScreenTitle"));

		app.Click("Menu/backButton");
		Assert.True(app.Until(() => Scene.SceneState == E_SceneState.Default && Get<Collider>("Menu/menuVideo").enabled));
		app.Click("Menu/menuVideo");
		Assert.True(app.Until(() => Items().All(m => m.mediaType == E_MediaType.Video) && Titles()[0] == "Vienna" && Settled()));
		app.Play(0);
		Assert.True(app.Until(() => MediaPlayer.CurrentPlayerState == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING));
		// For a video, the slideshow button pauses playback and a second press resumes it.
		app.Click("Menu/slideShowButton");
		Assert.True(app.Until(() => Video.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED));
		app.Click("Menu/slideShowButton");
		Assert.True(app.Until(() => Video.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING));
	}

	[Fact]
	public void EveryItemShownGoesToTheFrontOfTheHistoryOnceAndTheRowPages()
	{
		using var app = new App();
		ShowPhotos(app);
		app.Play(0);
		for (int i = 0; i < 5; i++)
		{
			app.Click("Menu/nextButton");
			// Each step shows the next gallery title; Until reads i before the loop moves on.
			Assert.True(app.Until(() => SphereTexture.width == 64 && Text("Menu/fullScreenTitle") == Titles()[i + 1]));
		}
		app.Click("Menu/previousButton");
		Assert.True(app.Until(() => Text("Menu/fullScreenTitle") == "Helsinki"));
		// After Vienna, Paris, Rome, Prague, Helsinki, New York and Helsinki again, Helsinki moves
		// to the front instead of appearing twice, leaving six entries with Vienna last.
		string[] expected = { "Helsinki", "New York", "Prague", "Rome", "Paris" };
		Assert.Equal(expected, Enumerable.Range(0, 5).Select(i => Get<GalleryInteractiveButton>("Menu/History" + i).MediaData.title));
		app.Click("Menu/backButton");
		Assert.True(app.Until(() => Scene.SceneState == E_SceneState.Default && Get<Collider>("Menu/rightHistoryArrow").enabled));
		// Six entries in a row of five give two pages, the second holding only Vienna.
		Assert.Equal(2, Scene.TotalHistoryPages);
		app.Click("Menu/rightHistoryArrow");
		Assert.True(app.Until(() => Text("Menu/pagingHistoryLabel") == "2 / 2" && Text("Menu/History0/title") == "Vienna" && Text("Menu/History1/title") == ""));
	}
}
