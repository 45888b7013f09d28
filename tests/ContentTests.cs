/*
 * End-to-end checks of the gallery's content. Each test builds an App, whose constructor waits
 * until scene 1 is loaded and all nine tiles have titles; it then drives the app with host
 * commands (click, over, out, cancel, net) and reads the UI through App's static helpers. State
 * that changes over frames is polled with Until, which waits up to 60 seconds by default. Plain
 * asserts come only after Click's pause or a fixed Wait. Disposing the App resets the engine and
 * the network setting.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static App;

public class ContentTests
{
	/// <summary>
	/// The first nine best-of videos, in the order the gallery shows them; later checks compare
	/// whole pages or their prefixes against it.
	/// </summary>
	static readonly string[] FirstVideos = { "Vienna", "Paris", "Rome", "Prague", "Helsinki", "New York", "Rio de Janeiro", "Tokyo", "Bangkok" };

	[Fact]
	public void BestOfShowsTheFirstNineVideosWithTheirThumbnails()
	{
		using var app = new App();
		Assert.Equal(FirstVideos, Titles());
		Assert.All(Items(), m => Assert.Equal(E_MediaType.Video, m.mediaType));
		Assert.Equal("One Day In", Text("Menu/Gallery0/subtitle"));
		// Thumbnails arrive after the titles, so their size is polled: all nine must be 24 pixels
		// wide before the last one's height of 16 is checked.
		Assert.True(app.Until(() => Enumerable.Range(0, 9).All(i => Get<RawImage>("Menu/Gallery" + i + "/mainRawImage").texture.width == 24)));
		Assert.Equal(16, Get<RawImage>("Menu/Gallery8/mainRawImage").texture.height);
	}

	[Fact]
	public void APlaceWithoutMediaIsSkippedAndLogged()
	{
		using var app = new App();
		// The place with no media is named in the log by its id, and its title never reaches the
		// best-of list, which is read from the scene manager's private field.
		Assert.True(app.Logged("No media for Best of place ->p13"));
		Assert.DoesNotContain(Field<System.Collections.Generic.List<DB_MediaData>>(Scene, "_bestOfMediaData"), m => m.title == "Atlantis");
	}

	[Fact]
	public void TheContinentFilterKeepsOnlyThatContinentOnBestOfAndDestinations()
	{
		using var app = new App();
		app.Click("Menu/menuEurope");
		// Europe keeps the first five videos, and the other four tiles have empty titles.
		Assert.True(app.Until(() => Titles().SequenceEqual(FirstVideos.Take(5).Concat(Enumerable.Repeat("", 4)))));
		app.Click("Menu/menuAmerica");
		// America matches items whose continent value is 6 or 7; only two best-of items do.
		Assert.True(app.Until(() => Items().Count == 2 && Items().All(m => m.poi.continent == 6 || m.poi.continent == 7)));
		app.Click("Menu/menuAll");
		Assert.True(app.Until(() => Titles().SequenceEqual(FirstVideos)));
		// Destinations replaces the videos with city tiles, each with the guid cityVideo; choosing
		// Europe afterwards filters these down to five.
		app.Click("Menu/menuDestinations");
		Assert.True(app.Until(() => Items().Count == 9 && Items().All(m => m.guid == "cityVideo")));
		app.Click("Menu/menuEurope");
		Assert.True(app.Until(() => Items().Count == 5 && Items().All(m => m.guid == "cityVideo" && m.poi.continent == 1)));
		// Favourites switch the continents off and Best Of on again: they still follow the screen's fades.
		app.Click("Menu/menuFavourites");
		app.Click("Menu/menuBestOf");
		Assert.True(app.Until(() => Titles()[0] == "Vienna" && Find("Menu/Gallery0").transform.localScale.x > 0.99f));
		app.Press(0, "playIco");
		// Pressing play fades the camera to full black (alpha 1); during the fade the continent
		// icons are not clickable, as their private isClickable field shows.
		Assert.True(app.Until(() => GameManager.Instance.camFade.Alpha == 1f));
		Assert.False(Field<bool>(Get<MenuIco>("Menu/menuEurope"), "isClickable"));
	}

	[Fact]
	public void PhotoAndVideoSwitchTheGalleryToThatType()
	{
		using var app = new App();
		app.Click("Menu/menuPhoto");
		// The subtitle is read only once every tile again holds a photo item and a title.
		Assert.True(app.Until(() => Items().All(m => m.mediaType == E_MediaType.Photo) && Titles().All(t => t != "")));
		Assert.Equal("Photo From", Text("Menu/Gallery0/subtitle"));
		Assert.True(Get<MenuIco>("Menu/menuPhoto").IsActive && !Get<MenuIco>("Menu/menuVideo").IsActive);
		app.Click("Menu/menuVideo");
		Assert.True(app.Until(() => Items().Count == 9 && Items().All(m => m.mediaType == E_MediaType.Video)));
	}

	[Fact]
	public void PagingShowsArrowsAndWrapsBothWays()
	{
		using var app = new App();
		Assert.True(Get<Text>("Menu/pagingLabel").enabled);
		Assert.Equal("1 / 2", Text("Menu/pagingLabel"));
		app.Click("Menu/rightArrow");
		// The second page starts at Sydney and holds three items, so the fourth title is empty.
		Assert.True(app.Until(() => Text("Menu/pagingLabel") == "2 / 2" && Titles()[0] == "Sydney" && Titles()[3] == ""));
		app.Click("Menu/rightArrow");
		// Right on the last page wraps to the first, and left on the first wraps back to the last.
		Assert.True(app.Until(() => Text("Menu/pagingLabel") == "1 / 2" && Titles()[0] == "Vienna"));
		app.Click("Menu/leftArrow");
		Assert.True(app.Until(() => Text("Menu/pagingLabel") == "2 / 2" && Titles()[0] == "Sydney"));
		app.Click("Menu/menuEurope");
		// Europe fits on one page, so the paging label is hidden and the arrow's collider is off.
		Assert.True(app.Until(() => !Get<Text>("Menu/pagingLabel").enabled && !Get<Collider>("Menu/rightArrow").enabled));
	}

	[Fact]
	public void DestinationsListCityTilesAndTheBackLabelReturnsToTheirPage()
	{
		using var app = new App();
		app.Click("Menu/menuDestinations");
		Assert.True(app.Until(() => Items().All(m => m.guid == "cityVideo") && Titles().SequenceEqual(FirstVideos)));
		app.Run("over Menu/Gallery0");
		app.Wait(1);
		Assert.False(Get<Collider>("Menu/Gallery0/playIco").enabled || Get<Collider>("Menu/Gallery0/infoIco").enabled);
		app.Click("Menu/rightArrow");
		Assert.True(app.Until(() => Text("Menu/pagingLabel") == "2 / 2" && Titles()[3] == "Kyoto"));
		// The Kyoto city tile opens its media, one item here, under a top label naming the city;
		// the back label returns to page 2 with Kyoto in its place.
		app.Click("Menu/Gallery3");
		Assert.True(app.Until(() => Titles()[0] == "Kyoto Temples" && Titles()[1] == "" && Get<Text>("Menu/textTopLabel").enabled));
		Assert.Equal("Kyoto", Text("Menu/textTopLabel"));
		app.Click("Menu/backTopLabel");
		Assert.True(app.Until(() => Text("Menu/pagingLabel") == "2 / 2" && Titles()[3] == "Kyoto" && !Get<Text>("Menu/textTopLabel").enabled));
	}

	[Fact]
	public void GazeBringsAnItemForwardWithItsIconsAndMenuItemsReact()
	{
		using var app = new App();
		Transform item = Find("Menu/Gallery0").transform;
		Vector3 rest = item.localPosition;
		app.Run("over Menu/Gallery0");
		app.Wait(1);
		// Gaze moves the tile forward by one unit of local z; the third argument compares to three
		// decimals.
		Assert.Equal(rest.z - 1, item.localPosition.z, 3);
		foreach (string icon in new[] { "playIco", "favIco", "infoIco", "downloadIco" })
			Assert.True(Get<Collider>("Menu/Gallery0/" + icon).enabled && Get<Image>("Menu/Gallery0/" + icon).color.a > 0.99f, icon);
		app.Run("out Menu/Gallery0");
		app.Wait(1);
		Assert.Equal(rest.z, item.localPosition.z, 3);
		Assert.False(Get<Collider>("Menu/Gallery0/playIco").enabled);

		Transform europe = Find("Menu/menuEurope").transform;
		float scale = europe.localScale.y;
		app.Run("over Menu/menuEurope");
		app.Wait(1);
		// Menu icons grow to 1.5 times their height under gaze and set their image's green channel
		// to 183/255.
		Assert.Equal(scale * 1.5f, europe.localScale.y, 3);
		Assert.Equal(183f / 255f, Get<Image>("Menu/menuEurope/ico").color.g, 3);
		app.Run("out Menu/menuEurope");
		app.Wait(1);
		Assert.Equal(scale, europe.localScale.y, 3);

		// This is the renderer's own material copy; its tint alpha is 0.2 at rest and 1 under
		// gaze.
		Material tint = Get<MeshRenderer>("OverAlpha").material;
		Assert.Equal(0.2f, tint.GetColor("_TintColor").a, 3);
		app.Run("over OverAlpha");
		app.Wait(1);
		Assert.Equal(1f, tint.GetColor("_TintColor").a, 3);
		// Gazing at OverScaler ends the gaze on OverAlpha, whose tint drops back to 0.2, and
		// raises OverScaler to local y 0.5 until the gaze leaves it.
		app.Run("over OverScaler");
		app.Wait(2);
		Assert.Equal(0.2f, tint.GetColor("_TintColor").a, 3);
		Assert.Equal(0.5f, Find("OverScaler").transform.localPosition.y, 3);
		app.Run("out OverScaler");
		app.Wait(2);
		Assert.Equal(0f, Find("OverScaler").transform.localPosition.y, 3);
	}

	[Fact]
	public void InfoTurnsTheItemToItsDescriptionPagedByArrowsUntilBackOrCancel()
	{
		using var app = new App();
		const string detail = "Menu/Gallery0/detailMenuHolder/";
		app.Press(0, "infoIco");
		// Info turns the tile into VideoDetail with a three-page description and shrinks the other
		// tiles to zero scale.
		Assert.True(app.Until(() => Text(detail + "pagingLabel") == "1 / 3" && Button(0).CurrentGalleryStyle == E_GalleryStyle.VideoDetail));
		Assert.StartsWith("Vienna, the capital", Text(detail + "description"));
		Assert.True(app.Until(() => Find("Menu/Gallery1").transform.localScale.x < 0.01f));
		app.Click(detail + "rightArrow");
		Assert.Equal("2 / 3", Text(detail + "pagingLabel"));
		app.Click(detail + "leftArrow");
		// From page 2, two lefts go to page 1 and then wrap to page 3, which ends with the
		// attribution.
		app.Click(detail + "leftArrow");
		Assert.Equal("3 / 3", Text(detail + "pagingLabel"));
		Assert.EndsWith("provided by Wikivoyage", Text(detail + "description"));
		Assert.True(app.Until(() => Get<Collider>(detail + "backButton").enabled));
		// Run, not Click, so the play button is checked 0.3 seconds after back, before its fade
		// delay is over.
		app.Run("click " + detail + "backButton");
		app.Wait(0.3f);
		Assert.True(Get<Image>(detail + "playButton").color.a > 0.99f, "the play button fades after its delay");
		Assert.True(app.Until(() => Button(0).CurrentGalleryStyle == E_GalleryStyle.Thumb && Find("Menu/Gallery1").transform.localScale.x > 0.99f));
		app.Press(1, "infoIco");
		Assert.True(app.Until(() => Button(1).CurrentGalleryStyle == E_GalleryStyle.VideoDetail));
		// The input's cancel event closes the detail view just as the back button does.
		app.Run("cancel");
		Assert.True(app.Until(() => Button(1).CurrentGalleryStyle == E_GalleryStyle.Thumb && Find("Menu/Gallery0").transform.localScale.x > 0.99f));
	}

	[Fact]
	public void ADetailAnswerOf404IsLoggedAndTheViewStaysUsable()
	{
		using var app = new App();
		app.Click("Menu/rightArrow");
		Assert.True(app.Until(() => Titles()[2] == "Marrakesh"));
		app.Press(2, "infoIco");
		// The missing detail is logged as such and never gets as far as the parsing error.
		Assert.True(app.Until(() => app.Logged("No detail data received.")));
		Assert.False(app.Logged("Something went wrong while parsing detail."));
		Assert.True(app.Until(() => Get<Collider>("Menu/Gallery2/detailMenuHolder/backButton").enabled));
		app.Click("Menu/Gallery2/detailMenuHolder/backButton");
		Assert.True(app.Until(() => Button(2).CurrentGalleryStyle == E_GalleryStyle.Thumb && Find("Menu/Gallery0").transform.localScale.x > 0.99f));
	}

	[Fact]
	public void InternetChangesShowTheirMessagesRefreshTheGalleryAndLeaveFullScreen()
	{
		using var app = new App();
		app.Play(0);
		// Losing the network leaves full screen for the default view, shows the no-internet
		// message and empties the gallery and its paging label.
		app.Run("net none");
		Assert.True(app.Until(() => Scene.SceneState == E_SceneState.Default && Text("Menu/textMessage") == AppSettings.k_Err_NoInternet));
		Assert.All(Titles(), t => Assert.Equal("", t));
		Assert.False(Get<Text>("Menu/pagingLabel").enabled);
		app.Run("net cellular");
		Assert.True(app.Until(() => Text("Menu/textMessage") == AppSettings.k_Err_CellInternetConnection && Titles()[0] == "Vienna"));
		app.Run("net none");
		app.Wait(1);
		// Going to none and then to wifi clears the message and restores the gallery.
		app.Run("net wifi");
		Assert.True(app.Until(() => Text("Menu/textMessage") == "" && Titles()[0] == "Vienna" && Get<Text>("Menu/pagingLabel").enabled));
		app.Click("Menu/menuPhoto");
		// Photos filtered by menuAutralia leave no items, so the empty message appears.
		app.Click("Menu/menuAutralia");
		Assert.True(app.Until(() => Text("Menu/textMessage") == AppSettings.k_Err_Empty && Items().Count == 0));
	}
}
