/*
 * Draws a top-down minimap by attaching icon objects to in-scene characters and interactables and
 * rendering them with a dedicated overhead camera. Start clones the canvas and camera prefabs from
 * Assets and splits the camera culling masks so that icons, which sit on one layer, are drawn only
 * by the minimap's child camera. Update keeps that camera above the host object. FixedUpdate
 * creates missing icons and refreshes existing ones through one method per kind of target. The
 * shared AllMinimapIcons list of sprite renderer IDs is how each method tells whether a target
 * already has an icon.
 */
using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

class Minimap : MonoBehaviour
{
	GameObject _MiniMapCanvas;
	Camera _MiniMapCamera;
	CharacterDirection _direction;
	/// <summary>
	/// Every icon object and its children are moved to this layer. The masks in Start use the bit 1
	/// &lt;&lt; layer, which is 4194304 for 22.
	/// </summary>
	int layer = 22;

	/// <summary>
	/// Holds the instance IDs of the main SpriteRenderer of each icon created. Entries are added
	/// and never removed, so the IDs of destroyed icons stay in the list.
	/// </summary>
	List<int> AllMinimapIcons = new List<int>();

	/// <summary>
	/// Each icon's local scale is the target size divided by its texture size, so a 128-pixel
	/// texture at 2048 gets a scale of 16.
	/// </summary>
	Vector2 preferredSize = new Vector2(2048f, 2048f);
	Vector2 preferredChestSize = new Vector2(2048f, 2048f);
	Vector2 preferredQuestionSize = new Vector2(2048f, 2048f);
	Vector2 preferredTeleportSize = new Vector2(3072f, 3072f);
	Vector2 preferredBarrelSize = new Vector2(2048f, 2048f);
	/// <summary>
	/// Applies to trio icons only: 2048 * 1.25 = 2560, so a 128-pixel sprite gets a scale of 20.
	/// </summary>
	float preferredTrioBonusSizeScale = 1.25f;

	/// <summary>
	/// Per-type caches of scene targets. Each is filled by a scene search only while it is empty,
	/// so once a cache is filled, objects spawned later are not added to it.
	/// </summary>
	List<TeleporterInteraction> sceneTeleporters = new List<TeleporterInteraction>();
	List<ShopTerminalBehavior> sceneTrioChests = new List<ShopTerminalBehavior>();
	List<ChestBehavior> sceneChests = new List<ChestBehavior>();
	List<BarrelInteraction> sceneBarrels = new List<BarrelInteraction>();
	List<Transform> sceneQuestionMarks = new List<Transform>();

	void Start()
	{
		this._MiniMapCanvas = Instantiate<GameObject>(MelteTro.Assets.MinimapCanvas);
		this._MiniMapCamera = Instantiate<GameObject>(MelteTro.Assets.MinimapCamera, Vector3.zero, Quaternion.identity).GetComponentInChildren<Camera>();
		// Points the camera straight down so the map is a top view.
		_MiniMapCamera.transform.rotation = Quaternion.LookRotation(Vector3.down);

		var cameraRigControllers = CameraRigController.readOnlyInstancesList;
		for (int i = 0; i < cameraRigControllers.Count; i++)
		{
			var cameraRigController = cameraRigControllers[i];
			if (cameraRigController == null) continue;
			if (cameraRigController.sceneCam == null) continue;
			var cam = cameraRigController.sceneCam.GetComponent<Camera>();
			if (cam == null) continue;
			// Clears the icon layer bit from each current scene camera's mask so that icons stay
			// out of the normal game view.
			cam.cullingMask &= ~(1 << layer);
		}

		// The minimap camera also skips the icon layer, while its first child camera renders only
		// that layer, so the level and the icons are drawn by separate cameras.
		_MiniMapCamera.cullingMask &= ~(1 << layer);
		_MiniMapCamera.transform.GetChild(0).GetComponent<Camera>().cullingMask = (1 << layer);
		// With the camera 150 units above the host (set in Update), anything nearer than 75 units
		// to the camera is not drawn, which cuts off the upper half of that gap.
		_MiniMapCamera.nearClipPlane = 75f;
		_direction = GetComponent<CharacterDirection>();

		// If the PostProcessLayer is missing, GetComponent returns null and the resulting
		// exception is swallowed, so fog is disabled only when the component exists.
		try
		{
			_MiniMapCamera.GetComponent<PostProcessLayer>().fog.enabled = false;
		}
		catch (Exception) { };
	}

	void Update()
	{
		if (this._MiniMapCamera == null) return;

		//This camera must follow the player
		this._MiniMapCamera.transform.position = this.transform.position + this.transform.up * 150f;
	}

	void FixedUpdate()
	{
		PopulateMinimap();
	}

	void PopulateMinimap()
	{
		// Each call is independent. Bodies are read from the live CharacterBody list rather than
		// from a cache.
		CreateUpdateBodyIcons();
		CreateUpdateChestIcons();
		CreateUpdateTrioIcons();
		CreatePortalIcon();
		CreateUpdateBarrelIcons();
		CreateUpdateEverythingElse();
	}

	void CreatePortalIcon()
	{
		// Only while the cache is empty is the scene searched again, so on a stage with no
		// teleporter the search runs every tick.
		if (sceneTeleporters.Count() < 1) sceneTeleporters = FindObjectsOfType<TeleporterInteraction>().ToList();

		foreach (var teleporter in sceneTeleporters)
		{
			if (teleporter == null) continue;

			// An existing icon is found as a child SpriteRenderer whose instance ID was recorded
			// when the icon was made and parented here. Teleporter icons are never hidden
			// afterwards.
			var icon = teleporter.GetComponentsInChildren<SpriteRenderer>().Where(x => AllMinimapIcons.Contains(x.GetInstanceID())).FirstOrDefault();
			if (icon != null) continue;

			GameObject minimapGameObject = Instantiate(MelteTro.Assets.MainAssetBundle.LoadAsset<GameObject>("MinimapObj"));
			var spriteRenderer = minimapGameObject.GetComponentInChildren<SpriteRenderer>();
			AllMinimapIcons.Add(spriteRenderer.GetInstanceID());
			spriteRenderer.sprite = MelteTro.Assets.TeleporterSprite;
			spriteRenderer.transform.localScale = new Vector3(preferredTeleportSize.x / spriteRenderer.sprite.texture.width, preferredTeleportSize.y / spriteRenderer.sprite.texture.height, 1);

			// The prefab carries a pointer sprite named PlayerPointer, and only body icons keep it
			// visible.
			var pointer = minimapGameObject.GetComponentsInChildren<SpriteRenderer>().Where(x => x.sprite.name.Equals("PlayerPointer", StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
			if (pointer) pointer.gameObject.SetActive(false);

			foreach (Transform t in minimapGameObject.GetComponentsInChildren<Transform>())
			{
				t.gameObject.layer = layer;
			}

			minimapGameObject.transform.position = teleporter.transform.position;
			// Parenting the icon to its target makes it follow the target and be destroyed with
			// it, and lets the child search find it on later ticks.
			minimapGameObject.transform.SetParent(teleporter.transform);
		}
	}
	void CreateUpdateTrioIcons()
	{
		if (sceneTrioChests.Count() < 1) sceneTrioChests = FindObjectsOfType<ShopTerminalBehavior>().ToList();

		foreach (var chest in sceneTrioChests)
		{
			if (chest == null) continue;

			// The search starts at the terminal's root, so terminals sharing a root share a single
			// icon. Any of them that should not show on the scanner hides that shared icon.
			var icon = chest.transform.root.GetComponentsInChildren<SpriteRenderer>().Where(x => AllMinimapIcons.Contains(x.GetInstanceID())).FirstOrDefault();

			if (icon != null)
			{
				var interactable = chest.GetComponent<IInteractable>();
				if (interactable != null)
				{
					if (!interactable.ShouldShowOnScanner())
					{
						// Disables every SpriteRenderer under the icon renderer's parent. Nothing
						// in this class enables them again.
						foreach (SpriteRenderer r in icon.transform.parent.GetComponentsInChildren<SpriteRenderer>())
						{
							r.enabled = false;
						}
					}
				}
				continue;
			}

			GameObject minimapGameObject = Instantiate(MelteTro.Assets.MainAssetBundle.LoadAsset<GameObject>("MinimapObj"));
			var spriteRenderer = minimapGameObject.GetComponentInChildren<SpriteRenderer>();
			AllMinimapIcons.Add(spriteRenderer.GetInstanceID());
			spriteRenderer.sprite = MelteTro.Assets.TrioChestSprite;
			spriteRenderer.transform.localScale = new Vector3(preferredChestSize.x * preferredTrioBonusSizeScale / spriteRenderer.sprite.texture.width, preferredChestSize.y * preferredTrioBonusSizeScale / spriteRenderer.sprite.texture.height, 1);

			var pointer = minimapGameObject.GetComponentsInChildren<SpriteRenderer>().Where(x => x.sprite.name.Equals("PlayerPointer", StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
			if (pointer) pointer.gameObject.SetActive(false);

			foreach (Transform t in minimapGameObject.GetComponentsInChildren<Transform>())
			{
				t.gameObject.layer = layer;
			}

			minimapGameObject.transform.position = chest.transform.position;
			minimapGameObject.transform.SetParent(chest.transform);
		}
	}

	void CreateUpdateChestIcons()
	{
		if (sceneChests.Count() < 1) sceneChests = FindObjectsOfType<ChestBehavior>().ToList();

		foreach (var chest in sceneChests)
		{
			if (chest == null) continue;

			var icon = chest.GetComponentsInChildren<SpriteRenderer>().Where(x => AllMinimapIcons.Contains(x.GetInstanceID())).FirstOrDefault();

			if (icon != null)
			{
				var interactable = chest.GetComponent<IInteractable>();
				if (interactable != null)
				{
					if (!interactable.ShouldShowOnScanner())
					{
						foreach (SpriteRenderer r in icon.transform.parent.GetComponentsInChildren<SpriteRenderer>())
						{
							r.enabled = false;
						}
					}
				}
				continue;
			}

			GameObject minimapGameObject = Instantiate(MelteTro.Assets.MainAssetBundle.LoadAsset<GameObject>("MinimapObj"));
			var spriteRenderer = minimapGameObject.GetComponentInChildren<SpriteRenderer>();
			AllMinimapIcons.Add(spriteRenderer.GetInstanceID());
			spriteRenderer.sprite = MelteTro.Assets.ChestSprite;
			spriteRenderer.transform.localScale = new Vector3(preferredChestSize.x / spriteRenderer.sprite.texture.width, preferredChestSize.y / spriteRenderer.sprite.texture.height, 1);

			var pointer = minimapGameObject.GetComponentsInChildren<SpriteRenderer>().Where(x => x.sprite.name.Equals("PlayerPointer", StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
			if (pointer) pointer.gameObject.SetActive(false);

			foreach (Transform t in minimapGameObject.GetComponentsInChildren<Transform>())
			{
				t.gameObject.layer = layer;
			}

			minimapGameObject.transform.position = chest.transform.position;
			minimapGameObject.transform.SetParent(chest.transform);
		}
	}

	void CreateUpdateBarrelIcons()
	{
		if (sceneBarrels.Count() < 1) sceneBarrels = FindObjectsOfType<BarrelInteraction>().ToList();

		foreach (var barrel in sceneBarrels)
		{
			if (barrel == null) continue;

			var icon = barrel.GetComponentsInChildren<SpriteRenderer>().Where(x => AllMinimapIcons.Contains(x.GetInstanceID())).FirstOrDefault();

			if (icon != null)
			{
				var interactable = barrel.GetComponent<IInteractable>();
				if (interactable != null)
				{
					if (!interactable.ShouldShowOnScanner())
					{
						foreach (SpriteRenderer r in icon.transform.parent.GetComponentsInChildren<SpriteRenderer>())
						{
							r.enabled = false;
						}
					}
				}
				continue;
			}

			GameObject minimapGameObject = Instantiate(MelteTro.Assets.MainAssetBundle.LoadAsset<GameObject>("MinimapObj"));
			var spriteRenderer = minimapGameObject.GetComponentInChildren<SpriteRenderer>();
			AllMinimapIcons.Add(spriteRenderer.GetInstanceID());
			spriteRenderer.sprite = MelteTro.Assets.BarrelSprite;
			spriteRenderer.transform.localScale = new Vector3(preferredBarrelSize.x / spriteRenderer.sprite.texture.width, preferredBarrelSize.y / spriteRenderer.sprite.texture.height , 1);

			var pointer = minimapGameObject.GetComponentsInChildren<SpriteRenderer>().Where(x => x.sprite.name.Equals("PlayerPointer", StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
			if (pointer) pointer.gameObject.SetActive(false);

			foreach (Transform t in minimapGameObject.GetComponentsInChildren<Transform>())
			{
				t.gameObject.layer = layer;
			}

			minimapGameObject.transform.position = barrel.transform.position;
			minimapGameObject.transform.SetParent(barrel.transform);
		}
	}
	void CreateUpdateEverythingElse()
	{

		if (sceneQuestionMarks.Count() < 1)
		{
			// Takes every Transform with an IInteractable, so this set can overlap the targets of
			// the type-specific methods.
			sceneQuestionMarks = FindObjectsOfType<Transform>().Where(x=>x.GetComponent<IInteractable>()!=null).ToList();
		}

		foreach (var questionMark in sceneQuestionMarks)
		{
			if (questionMark == null) continue;

			// Because the search starts at the root, a target whose root already holds any
			// recorded icon gets no question-mark icon. This includes a chest given an icon
			// earlier in the same tick.
			var icon = questionMark.root.GetComponentsInChildren<SpriteRenderer>().Where(x => AllMinimapIcons.Contains(x.GetInstanceID())).FirstOrDefault();

			if (icon != null)
			{
				var interactable = questionMark.GetComponent<IInteractable>();
				if (interactable != null)
				{
					if (!interactable.ShouldShowOnScanner())
					{
						foreach (SpriteRenderer r in icon.transform.parent.GetComponentsInChildren<SpriteRenderer>())
						{
							r.enabled = false;
						}
					}
				}
				continue;
			}

			GameObject minimapGameObject = Instantiate(MelteTro.Assets.MainAssetBundle.LoadAsset<GameObject>("MinimapObj"));
			var spriteRenderer = minimapGameObject.GetComponentInChildren<SpriteRenderer>();
			AllMinimapIcons.Add(spriteRenderer.GetInstanceID());
			spriteRenderer.sprite = MelteTro.Assets.QuestionSprite;
			spriteRenderer.transform.localScale = new Vector3(preferredQuestionSize.x / spriteRenderer.sprite.texture.width, preferredQuestionSize.y / spriteRenderer.sprite.texture.height, 1);

			var pointer = minimapGameObject.GetComponentsInChildren<SpriteRenderer>().Where(x => x.sprite.name.Equals("PlayerPointer", StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
			if (pointer) pointer.gameObject.SetActive(false);

			foreach (Transform t in minimapGameObject.GetComponentsInChildren<Transform>())
			{
				t.gameObject.layer = layer;
			}

			minimapGameObject.transform.position = questionMark.transform.position;
			minimapGameObject.transform.SetParent(questionMark.transform);
		}
	}
	void CreateUpdateBodyIcons()
	{
		// The live body list is walked each tick, so newly spawned bodies get icons.
		foreach (var characterBody in CharacterBody.readOnlyInstancesList)
		{
			if (characterBody == null) continue;
			var icon = characterBody.GetComponentsInChildren<SpriteRenderer>().Where(x => AllMinimapIcons.Contains(x.GetInstanceID())).FirstOrDefault();

			if (icon != null)
			{
				var characterDirection = characterBody.GetComponent<CharacterDirection>();
				if (characterDirection != null)
				{
					// The facing is flattened to the horizontal plane. The icon's parent then gets
					// a pitch of 90 plus that yaw, so it lies flat for the overhead camera and
					// turns with the body.
					Vector3 forward = characterDirection.forward;
					forward.y = 0f;
					forward.Normalize();
					Quaternion rotation = Util.QuaternionSafeLookRotation(forward);
					icon.transform.parent.rotation = Quaternion.Euler(90, rotation.eulerAngles.y, 0);
				}
				continue;
			}

			GameObject minimapGameObject = Instantiate(MelteTro.Assets.MainAssetBundle.LoadAsset<GameObject>("MinimapObj"));
			var spriteRenderer = minimapGameObject.GetComponentInChildren<SpriteRenderer>();
			AllMinimapIcons.Add(spriteRenderer.GetInstanceID());


			Texture2D portrait;

			// portraitIcon is cast to Texture2D. When portraitIcon is null, the plain white
			// texture is used instead.
			if (characterBody.portraitIcon != null)
				portrait = characterBody.portraitIcon as Texture2D;
			else
			{
				portrait = Texture2D.whiteTexture;
			}
			// A cropped copy is made so the source texture is left untouched. The copy and its
			// sprite are destroyed by RuntimePortrait.
			portrait = Duplicate(portrait);
			var portraitSprite = Sprite.Create(portrait, new Rect(0, 0, portrait.width, portrait.height), new Vector2(0.5f, 0.5f));
			spriteRenderer.sprite = portraitSprite;
			minimapGameObject.AddComponent<RuntimePortrait>().sprite = portraitSprite;
			spriteRenderer.transform.localScale = new Vector3(preferredSize.x / portrait.width, preferredSize.y / portrait.height, 1);

			var pointer = minimapGameObject.GetComponentsInChildren<SpriteRenderer>().Where(x => x.sprite.name.Equals("PlayerPointer", StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
			// The pointer is scaled 2.5 times past the portrait's target size. With a 256-pixel
			// pointer texture: 2048 / 256 * 2.5 = 20.
			pointer.transform.localScale = new Vector3(preferredSize.x / pointer.sprite.texture.width, preferredSize.y / pointer.sprite.texture.width, 1) * 2.5f;
			// Players get a translucent green pointer and monsters a translucent red-orange one.
			// Bodies of other teams keep the prefab's color.
			if (characterBody.teamComponent.teamIndex == TeamIndex.Player)
				pointer.color = new Color(0, 1f, 0.17f, 0.3f);
			else if (characterBody.teamComponent.teamIndex == TeamIndex.Monster)
				pointer.color = new Color(1f, 0.17f, 0, 0.3f);

			foreach (Transform t in minimapGameObject.GetComponentsInChildren<Transform>())
			{
				t.gameObject.layer = layer;
			}
			minimapGameObject.transform.position = characterBody.transform.position;
			minimapGameObject.transform.SetParent(characterBody.transform);
		}
	}

	/// <summary>
	/// Returns a readable copy of texture with everything outside a centered circle made
	/// transparent. The copy goes through a GPU blit, so the source need not be CPU-readable.
	/// </summary>
	Texture2D Duplicate(Texture2D texture)
	{
		RenderTexture renderTex = RenderTexture.GetTemporary(
					texture.width,
					texture.height,
					0,
					RenderTextureFormat.Default,
					RenderTextureReadWrite.Linear);

		Graphics.Blit(texture, renderTex);
		// ReadPixels reads from the active RenderTexture, so the temporary target is made active
		// for the read and the previous one is restored before release.
		RenderTexture previous = RenderTexture.active;
		RenderTexture.active = renderTex;
		Texture2D readableTexture = new Texture2D(texture.width, texture.height);
		readableTexture.ReadPixels(new Rect(0, 0, renderTex.width, renderTex.height), 0, 0);
		RenderTexture.active = previous;
		RenderTexture.ReleaseTemporary(renderTex);

		// In a 128 by 128 copy the radius is 64 and the center is (64, 64). Pixel (0, 0), at a
		// distance of about 90.5, is cleared, while (64, 10), at a distance of 54, is kept.
		int radius = readableTexture.width / 2;

		Vector2 currentPos = Vector2.zero;
		Vector2 midPos = new Vector2(readableTexture.width / 2,readableTexture.height/2);

		for (int x = 0; x < readableTexture.width; x++)
		{
			for (int y = 0; y < readableTexture.height; y++)
			{
				currentPos.Set(x, y);
				if (Vector2.Distance(currentPos, midPos) > radius)
					readableTexture.SetPixel(x, y, Color.clear);
			}
		}
		// Point filtering keeps pixels crisp when the small portrait is scaled up. Apply uploads
		// the SetPixel changes.
		readableTexture.filterMode = FilterMode.Point;

		readableTexture.Apply();
		return readableTexture;
	}

	/// <summary>
	/// Sits on a body icon and destroys its runtime portrait sprite and texture when the icon is
	/// destroyed along with its body.
	/// </summary>
	class RuntimePortrait : MonoBehaviour
	{
		/// <summary>
		/// Must be set before the object is destroyed, because OnDestroy dereferences it.
		/// </summary>
		public Sprite sprite;

		void OnDestroy()
		{
			Destroy(sprite.texture);
			Destroy(sprite);
		}
	}
}
