// Does the mod loader's part and the game's part on the stand-ins in stubs/, runs frames of the
// engine stand-in and prints what the minimap shows; the mod's own code does the rest.
using System;
using System.Linq;
using MelteTro;
using RoR2;
using UnityEngine;
using Object = UnityEngine.Object;

// The loader's part: the plug-in is added to a GameObject, and the engine runs its Awake.
new GameObject("BepInEx_Manager").AddComponent<MinimapPlugin>();

// The game's part: two players with their camera rigs, a monster and the interactables.
var player = Body("Player", TeamIndex.Player, true, new Vector3(0, 0, 0));
player.portraitIcon = new Texture2D(64, 64);
Rig(1, player);
Rig(2, Body("OtherPlayer", TeamIndex.Player, true, new Vector3(30, 0, 0)));
Body("Monster", TeamIndex.Monster, false, new Vector3(-30, 0, 20));
var chest = Place<ChestBehavior>("Chest", 10);
Place<ShopTerminalBehavior>("ShopTerminal", 20);
Place<TeleporterInteraction>("Teleporter", 30);
var barrel = Place<BarrelInteraction>("Barrel", 40);
Place<Interactable>("Shrine", 50);

for (int frame = 0; frame < 3; frame++) Engine.RunFrame();
Show("after the first frames");

player.transform.position = new Vector3(5, 2, -8);
player.GetComponent<CharacterDirection>().forward = new Vector3(1, 0, 1);
chest.used = true;
barrel.used = true;
Engine.RunFrame();
Show("after the player moved and turned, and the chest and the barrel were used");

CharacterBody Body(string name, TeamIndex team, bool playerControlled, Vector3 position)
{
	var body = new GameObject(name).AddComponent<CharacterBody>();
	body.transform.position = position;
	body.teamComponent.teamIndex = team;
	body.isPlayerControlled = playerControlled;
	body.gameObject.AddComponent<CharacterDirection>().forward = new Vector3(0, 0, 1);
	return body;
}

void Rig(int viewer, CharacterBody body)
{
	var rig = new GameObject(body.gameObject.name + "Rig").AddComponent<CameraRigController>();
	rig.viewer = new Viewer { netId = viewer };
	rig.target = body.gameObject;
	rig.sceneCam = new GameObject(body.gameObject.name + "SceneCamera").AddComponent<Camera>();
}

T Place<T>(string name, float x) where T : Component, new()
{
	var gameObject = new GameObject(name);
	gameObject.transform.position = new Vector3(x, 0, 40);
	return gameObject.AddComponent<T>();
}

void Show(string phase)
{
	Console.WriteLine($"== {phase}");
	foreach (var camera in Object.FindObjectsOfType<Camera>().Where(camera => camera.transform.parent == null))
	{
		var child = camera.GetComponentsInChildren<Camera>().Skip(1).FirstOrDefault();
		Console.WriteLine($"camera {camera.gameObject.name}: position {camera.transform.position}, rotation {camera.transform.rotation.eulerAngles}, culling mask {camera.cullingMask:X8}"
			+ (child ? $", child camera's culling mask {child.cullingMask:X8}" : ""));
	}
	foreach (var icon in Object.FindObjectsOfType<Transform>().Where(icon => icon.gameObject.name == "MinimapObj"))
	{
		var sprites = icon.GetComponentsInChildren<SpriteRenderer>();
		var pointer = sprites.FirstOrDefault(sprite => sprite.sprite.name == "PlayerPointer");
		Console.WriteLine($"icon on {icon.parent.gameObject.name}: sprite {(sprites[0].sprite.name == "" ? "portrait" : sprites[0].sprite.name)}, scale {sprites[0].transform.localScale}, "
			+ (pointer ? $"pointer {pointer.color}, facing {icon.up}" : "pointer hidden")
			+ $", visible {sprites[0].enabled}, on layer 22 {icon.GetComponentsInChildren<Transform>().All(part => part.gameObject.layer == 22)}");
	}
}
