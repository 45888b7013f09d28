/*
 * Checks the app's start-up path, its scene set-up and its helpers. Most tests build an App with
 * start: false and wait until scene 1 has loaded. Before that, the connection check in scene 0
 * decides whether loading goes ahead, and the saved lists and the HTTP cache in the data path are
 * read. Later checks read the fade, the menu icons, the meshes, the transforms and the log.
 */
using System;
using System.IO;
using System.Linq;
using DORTENOR.Helpers;
using UnityEngine;
using UnityEngine.VR;
using Xunit;
using static App;

public class StartTests
{
	[Fact]
	public void OnALocalNetworkTheAppLoadsFadesInAndSelectsBestOfVideoAll()
	{
		using var app = new App(start: false);
		Assert.True(app.Until(() => Engine.LoadedScene == 1));
		var fade = GameManager.Instance.camFade;
		// The fade first rises almost to fully opaque and then clears to zero, and only then is
		// Best Of active.
		Assert.True(app.Until(() => fade.Alpha > 0.99f));
		Assert.True(app.Until(() => fade.Alpha == 0f && Get<MenuIco>("Menu/menuBestOf").IsActive));
		Assert.True(Get<MenuIco>("Menu/menuVideo").IsActive);
		Assert.True(Get<MenuIco>("Menu/menuAll").IsActive);
		// On a fresh start the Best Of, Video and All filters are selected, while Photo and
		// Destinations are not.
		Assert.False(Get<MenuIco>("Menu/menuPhoto").IsActive || Get<MenuIco>("Menu/menuDestinations").IsActive);
		Assert.True(app.Logged("No Favourites.") && app.Logged("No Downloads."));
	}

	[Fact]
	public void CorruptSavedListsCountAsEmptyAndTheAppStillStarts()
	{
		string data = Directory.CreateTempSubdirectory("vr360-test").FullName;
		// Unreadable list files are logged and treated as empty, and start-up continues.
		File.WriteAllText(Path.Combine(data, "favorites.dat"), "garbage");
		File.WriteAllText(Path.Combine(data, "downloads.dat"), "garbage");
		using var app = new App(data, start: false);
		Assert.True(app.Until(() => Engine.LoadedScene == 1 && GameManager.Instance.camFade.Alpha == 0f && Get<MenuIco>("Menu/menuBestOf").IsActive));
		Assert.True(app.Logged("Cannot read " + Path.Combine(data, "downloads.dat")));
		Assert.Empty(Scene.favouritesMap);
	}

	[Fact]
	public void TheConnectionCheckWarnsUntilTheNetworkIsLocal()
	{
		using var app = new App(start: false);
		app.Run("net none");
		app.Wait(1);
		Assert.Equal(AppSettings.k_Err_NoInternet, Text("ConnectionCheck/errText"));
		app.Run("net cellular");
		app.Wait(1);
		Assert.Equal(AppSettings.k_Err_CellInternetConnection, Text("ConnectionCheck/errText"));
		// Neither no network nor cellular lets scene 1 load; the app stays in scene 0 showing the
		// matching error until the network is set to wifi.
		Assert.Equal(0, Engine.LoadedScene);
		app.Run("net wifi");
		Assert.True(app.Until(() => Engine.LoadedScene == 1));
	}

	[Fact]
	public void TappingTheVrIconTogglesVrModeAndBackQuitsSavingTheLists()
	{
		using var app = new App();
		Assert.True(GvrViewer.Instance.VRModeEnabled);
		// The first tap at this point turns VR mode off, and tapping the same point again leaves
		// it off. A tap at the second point turns it back on.
		app.Run("tap 960 30");
		app.Wait(0.1f);
		Assert.False(GvrViewer.Instance.VRModeEnabled);
		app.Run("tap 960 30");
		app.Wait(0.1f);
		Assert.False(GvrViewer.Instance.VRModeEnabled);
		app.Run("tap 1900 30");
		app.Wait(0.1f);
		Assert.True(GvrViewer.Instance.VRModeEnabled);
		app.Run("back");
		Assert.True(app.Until(() => Engine.QuitRequested));
		// Both list files are checked only after Engine.Shutdown has run.
		Engine.Shutdown();
		Assert.True(File.Exists(Path.Combine(app.DataPath, "favorites.dat")) && File.Exists(Path.Combine(app.DataPath, "downloads.dat")));
	}

	[Fact]
	public void ScenePiecesComeToLife()
	{
		using var app = new App(start: false);
		Assert.True(app.Until(() => Engine.LoadedScene == 1));
		var arch = Find("Architecture0").transform;
		Material shared = arch.GetComponent<SpriteRenderer>().sharedMaterial;
		app.Wait(1);
		// After one second, the architecture piece's shared material is still transparent and the
		// piece sits one unit up. It then fades in and settles at height zero.
		Assert.Equal(0f, shared.color.a);
		Assert.Equal(1f, arch.position.y);
		Assert.True(app.Until(() => shared.color.a == 1f && arch.position.y == 0f));
		Vector3 cloud = Find("Cloud").transform.position;
		Assert.True(app.Until(() => Math.Abs(Find("Cloud").transform.position.x - cloud.x) > 1));
		Assert.Equal(Quaternion.identity.eulerAngles, Find("Camera").transform.rotation.eulerAngles);
		Assert.True(Find("Important").activeInHierarchy);
		Assert.Equal(1.5f, VRSettings.renderScale);
		InputTracking.SetLocalRotation(VRNode.Head, Quaternion.Euler(0, 10, 0));
		// A head yaw of 10 degrees gives Rotation about 10 degrees. A yaw of 90 degrees gives only
		// about 20 degrees, so Rotation does not copy the head turn one-to-one.
		app.Wait(5);
		Assert.Equal(10f, Find("Rotation").transform.eulerAngles.y, 1);
		InputTracking.SetLocalRotation(VRNode.Head, Quaternion.Euler(0, 90, 0));
		app.Wait(5);
		Assert.Equal(20f, Find("Rotation").transform.eulerAngles.y, 1);
		// The head rotation is set back to identity so that it does not carry over into later
		// tests.
		InputTracking.SetLocalRotation(VRNode.Head, Quaternion.identity);
	}

	[Fact]
	public void TheBackgroundsAndMenuItemsAreBentOntoTheRadius()
	{
		using var app = new App(start: false);
		Assert.True(app.Until(() => Engine.LoadedScene == 1));
		Mesh mesh = Get<MeshFilter>("Menu/backgroundMenu").mesh;
		Assert.True(mesh.vertices.Length >= 20);
		// The background's vertices span z from below -50 to above -1, while its scale stays at
		// one. This means the bending is built into the mesh and not into the transform.
		Assert.True(mesh.vertices.Min(v => v.z) < -50 && mesh.vertices.Max(v => v.z) > -1);
		Assert.Equal(Vector3.one, Find("Menu/backgroundMenu").transform.localScale);
		Transform label = Find("Menu/menuEurope/label").transform;
		Assert.True(label.localScale.x > 1f);
		// The bent menu label is scaled wider than one and turned a little below 360 degrees of
		// yaw.
		Assert.InRange(label.localEulerAngles.y, 350f, 359.9f);
		Assert.True(label.position.z < 10f);
	}

	[Fact]
	public void TheHttpCacheIsCountedDisabledAndClearedAtStart()
	{
		string data = Directory.CreateTempSubdirectory("vr360-test").FullName;
		string cache = Directory.CreateDirectory(Path.Combine(data, "HTTPCache")).FullName;
		File.WriteAllText(Path.Combine(cache, "a"), "a");
		File.WriteAllText(Path.Combine(cache, "b"), "b");
		using var app = new App(data, start: false);
		Assert.True(app.Until(() => Engine.LoadedScene == 1));
		// Two cached files are counted before the cache is cleared and none after. Caching then
		// stays disabled, and the directory is left empty.
		Assert.True(app.Logged("Objects in cache 2") && app.Logged("Objects in cache 0"));
		Assert.True(BestHTTP.HTTPManager.IsCachingDisabled);
		Assert.Empty(Directory.GetFiles(cache));
	}

	[Fact]
	public void HelpersWrapIndexesReadBitsAndBuildAssetPaths()
	{
		// mod wraps negative values into the range, so mod(-1, 5) is 4 where C#'s % would give -1,
		// and mod(10, 5) is 0.
		Assert.Equal(4, Helpers.mod(-1, 5));
		Assert.Equal(0, Helpers.mod(10, 5));
		Assert.Equal(3, Helpers.GetIndexFromBitmaskedArray(8));
		// 8 has only bit 3 set. 12 has bits 2 and 3 set and still gives 3, so the highest set bit
		// decides the index.
		Assert.Equal(3, Helpers.GetIndexFromBitmaskedArray(12));
		using var app = new App(start: false);
		Assert.True(app.Until(() => Engine.LoadedScene == 1));
		Assert.Equal("jar:file://" + Application.dataPath + "!/assets/a.mp4", HelperMethods.GetPath("a.mp4"));
	}
}
