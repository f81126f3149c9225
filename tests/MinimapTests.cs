using System.Linq;
using MelteTro;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Each test starts from an empty scene and loads the mod as the loader does; rigs, bodies and
/// interactables are made through the stand-ins and frames run by the engine stand-in.
/// </summary>
public class MinimapTests
{
	const int IconLayer = 1 << 22;

	public MinimapTests()
	{
		foreach (var root in Object.FindObjectsOfType<Transform>().Where(transform => transform.parent == null).ToList()) Object.Destroy(root.gameObject);
		new GameObject("Loader").AddComponent<MinimapPlugin>();
	}

	static CharacterBody Body(TeamIndex team = TeamIndex.Player, bool playerControlled = true)
	{
		var body = new GameObject("Body").AddComponent<CharacterBody>();
		body.teamComponent.teamIndex = team;
		body.isPlayerControlled = playerControlled;
		body.gameObject.AddComponent<CharacterDirection>().forward = new Vector3(0, 0, 1);
		return body;
	}

	static void Rig(int viewer, GameObject target)
	{
		var rig = new GameObject("Rig").AddComponent<CameraRigController>();
		rig.viewer = new Viewer { netId = viewer };
		rig.target = target;
		rig.sceneCam = new GameObject("SceneCamera").AddComponent<Camera>();
	}

	/// <summary>A local player with its rig, after the frames that attach and start its minimap and mark the scene.</summary>
	static CharacterBody LocalPlayer(int frames = 3, CharacterBody body = null)
	{
		body = body ?? Body();
		Rig(1, body.gameObject);
		for (int frame = 0; frame < frames; frame++) Engine.RunFrame();
		return body;
	}

	static Transform[] Icons(Component marked) => marked.GetComponentsInChildren<Transform>().Where(transform => transform.gameObject.name == "MinimapObj").ToArray();
	static SpriteRenderer Pointer(Transform icon) => icon.GetComponentsInChildren<SpriteRenderer>().FirstOrDefault(renderer => renderer.sprite.name == "PlayerPointer");
	static Camera MinimapCamera() => Object.FindObjectsOfType<Camera>().Single(camera => camera.gameObject.name == "MinimapCamera");

	static void AssertNear(Vector3 expected, Vector3 actual)
	{
		Assert.Equal(expected.x, actual.x, 3);
		Assert.Equal(expected.y, actual.y, 3);
		Assert.Equal(expected.z, actual.z, 3);
	}

	[Fact]
	public void LoadingTheModLoadsTheBundlesPrefabsAndSprites()
	{
		Assert.Equal("MinimapCanvas", Assets.MinimapCanvas.name);
		Assert.Equal("MinimapCamera", Assets.MinimapCamera.name);
		Assert.Equal(new[] { "chestIcon", "chestTrioIcon", "portalIcon", "barrelIcon", "questionIcon" },
			new[] { Assets.ChestSprite, Assets.TrioChestSprite, Assets.TeleporterSprite, Assets.BarrelSprite, Assets.QuestionSprite }.Select(sprite => sprite.name));
	}

	[Fact]
	public void LoadingTwiceOpensTheBundleOnceAndReloadsTheAssets()
	{
		var bundle = Assets.MainAssetBundle;
		Assets.ChestSprite = null;
		new GameObject("SecondLoader").AddComponent<MinimapPlugin>();
		Assert.Same(bundle, Assets.MainAssetBundle);
		Assert.Equal("chestIcon", Assets.ChestSprite.name);
	}

	[Fact]
	public void TheLocalPlayersRigStartAttachesAMinimap()
	{
		Assert.NotNull(LocalPlayer(frames: 1).GetComponent<Minimap>());
	}

	[Fact]
	public void TheHookRefusesOtherViewersNonPlayersMissingTargetsAndSecondMinimaps()
	{
		var local = Body();
		var otherPlayer = Body();
		var monster = Body(TeamIndex.Monster, playerControlled: false);
		Rig(1, local.gameObject);
		Rig(2, otherPlayer.gameObject);
		Rig(1, monster.gameObject);
		Rig(1, null);
		Rig(1, local.gameObject);
		Engine.RunFrame();
		Assert.Single(local.GetComponentsInChildren<Minimap>());
		Assert.Null(otherPlayer.GetComponent<Minimap>());
		Assert.Null(monster.GetComponent<Minimap>());
	}

	[Fact]
	public void MinimapStartSetsUpTheTopDownView()
	{
		LocalPlayer(frames: 2);
		var sceneCamera = Object.FindObjectsOfType<Camera>().Single(camera => camera.gameObject.name == "SceneCamera");
		var camera = MinimapCamera();
		AssertNear(Vector3.down, camera.transform.rotation * new Vector3(0, 0, 1));
		Assert.Equal(~IconLayer, sceneCamera.cullingMask);
		Assert.Equal(~IconLayer, camera.cullingMask);
		Assert.Equal(IconLayer, camera.transform.GetChild(0).GetComponent<Camera>().cullingMask);
		Assert.Equal(75f, camera.nearClipPlane);
		Assert.False(camera.GetComponent<PostProcessLayer>().fog.enabled);
	}

	[Fact]
	public void TheMinimapCameraStays150AboveTheBodyAlongItsUp()
	{
		var body = LocalPlayer();
		body.transform.position = new Vector3(4, 5, 6);
		body.transform.rotation = Quaternion.Euler(0, 0, 90);
		Engine.RunFrame();
		AssertNear(new Vector3(4 - 150, 5, 6), MinimapCamera().transform.position);
	}

	[Fact]
	public void EveryBodyGetsOnePortraitIconWithATintedPointerThatTurnsWithIt()
	{
		var body = Body();
		body.portraitIcon = new Texture2D(64, 64);
		LocalPlayer(body: body);
		body.GetComponent<CharacterDirection>().forward = new Vector3(3, 7, 0);
		Engine.RunFrame();

		var icon = Assert.Single(Icons(body));
		var sprite = icon.GetComponentInChildren<SpriteRenderer>();
		Assert.NotSame(body.portraitIcon, sprite.sprite.texture);
		Assert.Equal(64, sprite.sprite.texture.width);
		AssertNear(new Vector3(32, 32, 1), sprite.transform.localScale);
		AssertNear(new Vector3(20, 20, 2.5f), Pointer(icon).transform.localScale);
		Assert.Equal(new Color(0, 1f, 0.17f, 0.3f), Pointer(icon).color);
		Assert.All(icon.GetComponentsInChildren<Transform>(), part => Assert.Equal(22, part.gameObject.layer));
		AssertNear(new Vector3(1, 0, 0), icon.up);
	}

	[Fact]
	public void APortraitIsCopiedAndCutRoundAndABodyWithoutOneGetsWhite()
	{
		var portrait = new Texture2D(8, 8);
		for (int x = 0; x < 8; x++)
			for (int y = 0; y < 8; y++)
				portrait.SetPixel(x, y, new Color(1, 0, 0, 1));
		var withPortrait = Body();
		withPortrait.portraitIcon = portrait;
		var without = Body();
		LocalPlayer();

		var cut = withPortrait.GetComponentInChildren<SpriteRenderer>().sprite.texture;
		Assert.Equal(new Color(1, 0, 0, 1), cut.GetPixel(4, 4));
		Assert.Equal(Color.clear, cut.GetPixel(0, 0));
		Assert.Equal(Color.clear, cut.GetPixel(7, 0));
		Assert.Equal(new Color(1, 0, 0, 1), portrait.GetPixel(0, 0));
		Assert.Equal(FilterMode.Point, cut.filterMode);
		var white = without.GetComponentInChildren<SpriteRenderer>().sprite.texture;
		Assert.Equal(Texture2D.whiteTexture.width, white.width);
		Assert.Equal(new Color(1, 1, 1, 1), white.GetPixel(2, 2));
	}

	[Fact]
	public void PointersAreGreenForPlayersRedForMonstersAndUntouchedForOtherTeams()
	{
		var monster = Body(TeamIndex.Monster, playerControlled: false);
		var neutral = Body(TeamIndex.Neutral, playerControlled: false);
		LocalPlayer();
		Assert.Equal(new Color(1f, 0.17f, 0, 0.3f), Pointer(Icons(monster)[0]).color);
		Assert.Equal(new Color(1, 1, 1, 1), Pointer(Icons(neutral)[0]).color);
	}

	static T Place<T>() where T : Component, new() => new GameObject(typeof(T).Name).AddComponent<T>();

	[Fact]
	public void EachInteractableGetsOneIconWithItsSpriteAndSize()
	{
		var marked = new (Component, string, float)[]
		{
			(Place<ChestBehavior>(), "chestIcon", 8), (Place<ShopTerminalBehavior>(), "chestTrioIcon", 10),
			(Place<TeleporterInteraction>(), "portalIcon", 12), (Place<BarrelInteraction>(), "barrelIcon", 8), (Place<Interactable>(), "questionIcon", 8),
		};
		LocalPlayer(frames: 4);
		foreach (var (component, spriteName, scale) in marked)
		{
			var icon = Assert.Single(Icons(component));
			var sprite = icon.GetComponentInChildren<SpriteRenderer>();
			Assert.Equal(spriteName, sprite.sprite.name);
			AssertNear(new Vector3(scale, scale, 1), sprite.transform.localScale);
			Assert.Null(Pointer(icon));
			Assert.All(icon.GetComponentsInChildren<Transform>(), part => Assert.Equal(22, part.gameObject.layer));
		}
	}

	[Fact]
	public void AUsedInteractablesIconIsHiddenButTheTeleportersStays()
	{
		var used = new Interactable[] { Place<ChestBehavior>(), Place<ShopTerminalBehavior>(), Place<BarrelInteraction>(), Place<Interactable>() };
		var teleporter = Place<TeleporterInteraction>();
		LocalPlayer();
		foreach (var interactable in used) interactable.used = true;
		Engine.RunFrame();
		foreach (var interactable in used)
			Assert.All(interactable.GetComponentsInChildren<SpriteRenderer>(), renderer => Assert.False(renderer.enabled));
		Assert.True(teleporter.GetComponentInChildren<SpriteRenderer>().enabled);
	}
}
