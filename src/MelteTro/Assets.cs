/*
 * Loads the mod's asset bundle, embedded in the assembly as a manifest resource, and keeps its
 * minimap prefabs and icon sprites in static fields for the Minimap component to read.
 * PopulateAssets must run before any Minimap starts, because Minimap.Start instantiates
 * MinimapCanvas and MinimapCamera directly.
 */
using R2API;
using System.Reflection;
using UnityEngine;

namespace MelteTro
{
	public static class Assets
	{
		public static AssetBundle MainAssetBundle = null;
		public static AssetBundleResourcesProvider Provider;
		public static GameObject MinimapCanvas;
		public static GameObject MinimapCamera;
		
		public static Sprite ChestSprite;
		public static Sprite TrioChestSprite;
		public static Sprite TeleporterSprite;
		public static Sprite BarrelSprite;
		public static Sprite QuestionSprite;
		public static void PopulateAssets()
		{
			// The bundle is read from the stream only once. Later calls reuse it but still reload
			// every prefab and sprite by name.
			if (!MainAssetBundle)
			{
				using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("MinimapProj._minimap"))
				{
					MainAssetBundle = AssetBundle.LoadFromStream(assetStream);
					Provider = new AssetBundleResourcesProvider("@MelteTro", MainAssetBundle);
				}
			}
			MinimapCanvas = MainAssetBundle.LoadAsset<GameObject>("MinimapCanvas");
			MinimapCamera = MainAssetBundle.LoadAsset<GameObject>("MinimapCamera");

			ChestSprite = MainAssetBundle.LoadAsset<Sprite>("chestIcon");
			TrioChestSprite = MainAssetBundle.LoadAsset<Sprite>("chestTrioIcon");
			TeleporterSprite  = MainAssetBundle.LoadAsset<Sprite>("portalIcon");
			BarrelSprite  = MainAssetBundle.LoadAsset<Sprite>("barrelIcon");
			QuestionSprite  = MainAssetBundle.LoadAsset<Sprite>("questionIcon");
		}
	}
}
