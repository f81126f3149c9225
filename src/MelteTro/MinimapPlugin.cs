/*
 * Loads assets when the plugin starts, then hooks camera rig start-up to attach a Minimap
 * component to the local player's character body. The hook first runs the original Start, then
 * goes on only for the rig whose viewer matches the first rig in the instance list and whose
 * target belongs to a player-controlled body.
 */
using UnityEngine;
using R2API.Utils;
using BepInEx;
using RoR2;
using System.Linq;

namespace MelteTro
{
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [R2APISubmoduleDependency(new string[] { "ResourcesAPI", "LoadoutAPI", "AssetPlus", "PrefabAPI" })]
    [BepInPlugin(MODUID, "Minimap", "1.0.0")]
    public class MinimapPlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.Selvinia.Minimap";

        private void Awake()
        {
            Assets.PopulateAssets();
            On.RoR2.CameraRigController.Start += CameraRigController_Start;
        }

        private void CameraRigController_Start(On.RoR2.CameraRigController.orig_Start orig, RoR2.CameraRigController self)
        {
            orig.Invoke(self);

            if(self == null) return;

            // The first listed rig is treated as the local one, and only a rig sharing its viewer
            // netId goes on.
            CameraRigController localCamera = CameraRigController.readOnlyInstancesList.First();
            if(localCamera == null) return;
            if(localCamera.viewer == null) return;
            if(self.viewer == null) return;
            if(localCamera.viewer.netId != self.viewer.netId) return;

            if(self.target == null) return;
            // The search starts at the target's root, so it finds a body that sits above or beside
            // the target object.
            CharacterBody rootBody = self.target.transform.root.GetComponentInChildren<CharacterBody>();
            if(rootBody == null) return;
            if(!rootBody.isPlayerControlled) return;

            // This check keeps the body at one Minimap if Start runs again for it.
            if(rootBody.GetComponent<Minimap>() == null)
                rootBody.gameObject.AddComponent<Minimap>();
        }
    }
}
