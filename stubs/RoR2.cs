// Stand-in for the game's own types (namespace RoR2) and its generated hooks (namespace On.RoR2),
// which no registry here serves: written from the mod's calls, with what the example and the
// tests set on them.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
	public enum TeamIndex { Neutral, Player, Monster }

	public class TeamComponent : MonoBehaviour
	{
		public TeamIndex teamIndex;
	}

	/// <summary>Who looks through a camera rig; players are told apart by their netId.</summary>
	public class Viewer
	{
		public int netId;
	}

	/// <summary>Keeps the live instances of T: each puts itself in the list when it awakes.</summary>
	public class InstanceTracked<T> : MonoBehaviour where T : InstanceTracked<T>
	{
		static readonly List<T> instances = new List<T>();
		public static readonly ReadOnlyCollection<T> readOnlyInstancesList = instances.AsReadOnly();
		protected virtual void Awake() => instances.Add((T)this);
		protected void OnDestroy() => instances.Remove((T)this);
	}

	public class CameraRigController : InstanceTracked<CameraRigController>
	{
		public Viewer viewer;
		public GameObject target;
		public Camera sceneCam;

		/// <summary>Goes through the handlers added to On.RoR2.CameraRigController.Start; the rig's own Start sets nothing here.</summary>
		void Start() => On.RoR2.CameraRigController.Run(rig => { }, this);
	}

	public class CharacterBody : InstanceTracked<CharacterBody>
	{
		public Texture portraitIcon;
		public bool isPlayerControlled;
		public TeamComponent teamComponent;

		protected override void Awake()
		{
			base.Awake();
			teamComponent = gameObject.AddComponent<TeamComponent>();
		}
	}

	public class CharacterDirection : MonoBehaviour
	{
		public Vector3 forward;
	}

	public interface IInteractable
	{
		bool ShouldShowOnScanner();
	}

	/// <summary>Shows on the scanner until it is used.</summary>
	public class Interactable : MonoBehaviour, IInteractable
	{
		public bool used;
		public bool ShouldShowOnScanner() => !used;
	}

	public class ChestBehavior : Interactable { }
	public class ShopTerminalBehavior : Interactable { }
	public class BarrelInteraction : Interactable { }
	public class TeleporterInteraction : MonoBehaviour { }

	public static class Util
	{
		public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward.magnitude < 1e-5f ? Quaternion.identity : Quaternion.LookRotation(forward);
	}
}

namespace On.RoR2
{
	public static class CameraRigController
	{
		public delegate void orig_Start(global::RoR2.CameraRigController self);
		public delegate void hook_Start(orig_Start orig, global::RoR2.CameraRigController self);
		public static event hook_Start Start;

		/// <summary>Runs the handlers, the last added outermost, each getting the next one in as orig; the innermost gets the original.</summary>
		internal static void Run(orig_Start original, global::RoR2.CameraRigController self)
		{
			var next = original;
			foreach (hook_Start handler in Start?.GetInvocationList() ?? new System.Delegate[0])
			{
				var inner = next;
				next = rig => handler(inner, rig);
			}
			next(self);
		}
	}
}
