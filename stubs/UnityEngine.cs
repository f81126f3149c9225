// Stand-in for the Unity engine (UnityEngine), which no registry here serves: the objects, the
// hierarchy, the frame loop, textures and the asset bundle that the mod calls, written from its
// calls. Engine.RunFrame is the only member that is not the engine's own: it runs one frame.
// Scale does not pass from a parent to its children's positions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		int id = ++lastId;
		public string name = "";

		public int GetInstanceID() => id;
		public static implicit operator bool(Object obj) => (object)obj != null;

		internal Object Copy()
		{
			var copy = (Object)MemberwiseClone();
			copy.id = ++lastId;
			return copy;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			var copy = (original as GameObject).Clone(null);
			GameObject.scene.Add(copy);
			foreach (var component in copy.GetComponentsInChildren<Component>()) Engine.Call(component, "Awake");
			return copy as T;
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			var copy = Instantiate(original);
			var transform = (copy as GameObject).transform;
			transform.position = position;
			transform.rotation = rotation;
			return copy;
		}

		public static T[] FindObjectsOfType<T>() where T : Object => GameObject.scene.ToList().SelectMany(root => root.GetComponentsInChildren<T>()).ToArray();

		/// <summary>Frees a texture's pixels; takes a GameObject and its children out of the scene, and OnDestroy runs on their components.</summary>
		public static void Destroy(Object obj)
		{
			if (obj is Texture texture) texture.pixels = null;
			if (!(obj is GameObject gameObject)) return;
			gameObject.transform.Detach();
			foreach (var component in gameObject.GetComponentsInChildren<Component>()) Engine.Call(component, "OnDestroy");
		}
	}

	public class GameObject : Object
	{
		/// <summary>The roots of the live scene; a prefab loaded from a bundle is not among them.</summary>
		internal static List<GameObject> scene = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		bool active = true;
		public int layer;

		public GameObject(string name = "")
		{
			this.name = name;
			Add(new Transform());
			scene.Add(this);
		}

		public Transform transform => (Transform)components[0];
		public void SetActive(bool value) => active = value;
		public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

		internal Component Add(Component component)
		{
			component.gameObject = this;
			components.Add(component);
			Engine.Call(component, "Awake");
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

		/// <summary>This object's components, then its children's, depth first, skipping inactive objects.</summary>
		public T[] GetComponentsInChildren<T>() => active
			? components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray()
			: new T[0];

		/// <summary>Copies this object, its components and its children, under the given parent.</summary>
		internal GameObject Clone(Transform parent)
		{
			var copy = (GameObject)Copy();
			copy.components = components.Select(component => (Component)component.Copy()).ToList();
			copy.components.ForEach(component => component.gameObject = copy);
			copy.transform.parentTransform = parent;
			copy.transform.children = transform.children.Select(child => child.gameObject.Clone(copy.transform).transform).ToList();
			return copy;
		}
	}

	public class Component : Object
	{
		internal bool started;
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
	}

	public class MonoBehaviour : Component { }

	public class Transform : Component
	{
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		Vector3 localPosition;
		Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Transform parent => parentTransform;
		public Transform root => parentTransform == null ? this : parentTransform.root;
		public Transform GetChild(int index) => children[index];
		public Vector3 up => rotation * Vector3.up;

		public Vector3 position
		{
			get => parentTransform == null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition;
			set => localPosition = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
		}

		public Quaternion rotation
		{
			get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
			set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
		}

		/// <summary>Keeps the world position and rotation, as the engine does by default.</summary>
		public void SetParent(Transform newParent)
		{
			var worldPosition = position;
			var worldRotation = rotation;
			Detach();
			parentTransform = newParent;
			newParent.children.Add(this);
			position = worldPosition;
			rotation = worldRotation;
		}

		/// <summary>Takes this transform out of its parent's children, or out of the scene's roots.</summary>
		internal void Detach()
		{
			if (parentTransform == null) GameObject.scene.Remove(gameObject);
			else parentTransform.children.Remove(this);
		}
	}

	public class Camera : Component
	{
		public int cullingMask = -1;
		public float nearClipPlane = 0.3f;
	}

	public class SpriteRenderer : Component
	{
		public Sprite sprite;
		public Color color = new Color(1, 1, 1, 1);
		public bool enabled = true;
	}

	public class Sprite : Object
	{
		public Texture2D texture;
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
	}

	public enum FilterMode { Bilinear, Point }
	public enum RenderTextureFormat { Default }
	public enum RenderTextureReadWrite { Linear }

	public class Texture : Object
	{
		internal Color[] pixels;
		public FilterMode filterMode;
		public int width { get; }
		public int height { get; }

		internal Texture(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		public Color GetPixel(int x, int y) => pixels[y * width + x];
	}

	public class Texture2D : Texture
	{
		public static readonly Texture2D whiteTexture = new Texture2D(4, 4) { pixels = Enumerable.Repeat(new Color(1, 1, 1, 1), 16).ToArray() };

		public Texture2D(int width, int height) : base(width, height) { }
		public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
		public void Apply() { }

		/// <summary>Copies the rectangle of the active render texture to (destX, destY).</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, RenderTexture.active.GetPixel((int)source.x + x, (int)source.y + y));
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		RenderTexture(int width, int height) : base(width, height) { }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) => new RenderTexture(width, height);
		public static void ReleaseTemporary(RenderTexture temporary) => temporary.pixels = null;
	}

	public static class Graphics
	{
		/// <summary>Copies the source's pixels into the target, sampling the nearest pixel.</summary>
		public static void Blit(Texture source, RenderTexture dest)
		{
			for (int y = 0; y < dest.height; y++)
				for (int x = 0; x < dest.width; x++)
					dest.pixels[y * dest.width + x] = source.GetPixel(x * source.width / dest.width, y * source.height / dest.height);
		}
	}

	/// <summary>
	/// Reads the plain-text placeholder bundle: "@name width height" is a sprite with a blank
	/// texture; any other line is an object, "name Component Component=sprite ...", whose leading
	/// spaces give its depth: a line without them starts a prefab, and deeper lines below it are its
	/// children.
	/// </summary>
	public class AssetBundle : Object
	{
		string[] lines;

		public static AssetBundle LoadFromStream(Stream stream) => new AssetBundle { lines = new StreamReader(stream).ReadToEnd().Replace("\r", "").Split('\n') };

		public T LoadAsset<T>(string name) where T : Object
		{
			if (typeof(T) == typeof(Sprite))
			{
				var fields = lines.Select(line => line.Split(' ')).FirstOrDefault(line => line[0] == "@" + name);
				return fields == null ? null : new Sprite { name = name, texture = new Texture2D(int.Parse(fields[1]), int.Parse(fields[2])) } as T;
			}
			int index = Array.FindIndex(lines, line => line.Split(' ')[0] == name);
			if (index < 0) return null;
			var prefab = Build(ref index);
			GameObject.scene.Remove(prefab);
			return prefab as T;
		}

		static int Depth(string line) => line.Length - line.TrimStart(' ').Length;

		GameObject Build(ref int index)
		{
			var fields = lines[index].Trim().Split(' ');
			var gameObject = new GameObject(fields[0]);
			foreach (var field in fields.Skip(1))
			{
				var parts = field.Split('=');
				var component = gameObject.Add((Component)Activator.CreateInstance(typeof(Engine).Assembly.GetTypes().Single(type => type.Name == parts[0])));
				if (parts.Length > 1) ((SpriteRenderer)component).sprite = LoadAsset<Sprite>(parts[1]);
			}
			int depth = Depth(lines[index]);
			while (index + 1 < lines.Length && lines[index + 1].Trim().Length > 0 && Depth(lines[index + 1]) > depth)
			{
				index++;
				Build(ref index).transform.SetParent(gameObject.transform);
			}
			return gameObject;
		}
	}

	public static class Engine
	{
		/// <summary>
		/// Runs one frame as the engine does: Start once on each component not yet started, then
		/// FixedUpdate, then Update on the started ones. A component added during the frame starts
		/// on the next.
		/// </summary>
		public static void RunFrame()
		{
			Each("Start", component => !component.started && (component.started = true));
			Each("FixedUpdate", component => component.started);
			Each("Update", component => component.started);
		}

		static void Each(string method, Func<Component, bool> when)
		{
			foreach (var component in Object.FindObjectsOfType<Component>().Where(when).ToList()) Call(component, method);
		}

		internal static void Call(Component component, string method) =>
			component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
	}
}

namespace UnityEngine.Rendering.PostProcessing
{
	public class PostProcessLayer : MonoBehaviour
	{
		public Fog fog = new Fog { enabled = true };
		public struct Fog { public bool enabled; }
	}
}
