// Stand-in for the mod loader BepInEx and for the R2API library, which no registry here serves:
// their attributes and the resources provider hold only what the mod passes them.
using UnityEngine;

namespace BepInEx
{
	public class BaseUnityPlugin : MonoBehaviour { }

	public class BepInPlugin : System.Attribute
	{
		public readonly string GUID, Name, Version;
		public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
	}

	public class BepInDependency : System.Attribute
	{
		public enum DependencyFlags { HardDependency = 1 }
		public readonly string DependencyGUID;
		public readonly DependencyFlags Flags;
		public BepInDependency(string guid, DependencyFlags flags) { DependencyGUID = guid; Flags = flags; }
	}
}

namespace R2API
{
	public class AssetBundleResourcesProvider
	{
		public readonly string ModPrefix;
		public readonly AssetBundle Bundle;
		public AssetBundleResourcesProvider(string modPrefix, AssetBundle bundle) { ModPrefix = modPrefix; Bundle = bundle; }
	}
}

namespace R2API.Utils
{
	public class R2APISubmoduleDependency : System.Attribute
	{
		public readonly string[] Submodules;
		public R2APISubmoduleDependency(string[] submodules) { Submodules = submodules; }
	}
}
