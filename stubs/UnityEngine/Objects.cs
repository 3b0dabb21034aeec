// Stand-in for the Unity engine (UnityEngine): the objects, components and maths that src/ calls,
// and nothing more. There is no renderer, no window and no audio; see Engine.cs for the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }

		public static GameObject Instantiate(GameObject original)
		{
			return original.Clone();
		}

		/// <summary>
		/// Only a GameObject is removed, at once and with its children, and a component passed here
		/// stays in place. Unity removes the component too and delays either removal to the end of
		/// the frame.
		/// </summary>
		public static void Destroy(Object o)
		{
			(o as GameObject)?.Remove();
		}

		public static void DontDestroyOnLoad(Object o)
		{
			((GameObject)o).keep = true;
		}
	}

	public class GameObject : Object
	{
		internal static List<GameObject> all = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		internal bool keep, destroyed;
		public bool activeSelf { get; private set; } = true;
		public Transform transform { get; }

		public GameObject(string name)
		{
			this.name = name;
			transform = (Transform)AddComponent(typeof(Transform));
			all.Add(this);
		}

		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		/// <summary>
		/// This only sets the flag; Unity also calls OnEnable or OnDisable on the object's
		/// behaviours.
		/// </summary>
		public void SetActive(bool value)
		{
			activeSelf = value;
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public Component AddComponent(Type type)
		{
			return Attach((Component)Activator.CreateInstance(type));
		}

		/// <summary>
		/// No Awake is called here. Unity calls Awake on an added MonoBehaviour right away when its
		/// object is active, whereas the engine stub only calls Start and Update.
		/// </summary>
		Component Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour m)
			{
				m.started = false;
				Engine.behaviours.Add(m);
			}
			return c;
		}

		public static GameObject Find(string name)
		{
			return all.Find(g => g.name == name && g.activeInHierarchy);
		}

		internal GameObject Clone()
		{
			// The clone keeps the original's name, where Unity's Instantiate appends (Clone).
			GameObject g = new GameObject(name) { activeSelf = activeSelf };
			g.transform.position = transform.position;
			g.transform.eulerAngles = transform.eulerAngles;
			g.transform.localScale = transform.localScale;
			foreach (Component c in components)
				if (!(c is Transform))
					g.Attach(c.Copy());
			foreach (Transform child in transform.children)
				child.gameObject.Clone().transform.SetParent(g.transform);
			return g;
		}

		internal void Remove()
		{
			destroyed = true;
			all.Remove(this);
			Engine.behaviours.RemoveAll(b => b.gameObject == this);
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.Remove();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		internal Component Copy()
		{
			return (Component)MemberwiseClone();
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool started;

		public void StartCoroutine(IEnumerator routine)
		{
			Engine.StartCoroutine(this, routine);
		}

		public void StopAllCoroutines()
		{
			Engine.StopCoroutines(this);
		}
	}

	/// <summary>
	/// Keeps the world position; a child follows its parent. Rotation and scale are only stored.
	/// </summary>
	public class Transform : Component
	{
		Vector3 local;
		internal List<Transform> children = new List<Transform>();
		public Transform parent { get; private set; }
		public Vector3 eulerAngles;
		public Vector3 localScale = Vector3.one;

		public Vector3 position
		{
			get => parent == null ? local : parent.position + local;
			set => local = parent == null ? value : value - parent.position;
		}

		public void SetParent(Transform p)
		{
			Vector3 world = position;
			parent?.children.Remove(this);
			parent = p;
			p?.children.Add(this);
			position = world;
		}

		public void Translate(Vector3 v)
		{
			position += v;
		}

		public Transform FindChild(string name)
		{
			return children.Find(c => c.name == name);
		}

		public int childCount => children.Count;

		public Transform GetChild(int index)
		{
			return children[index];
		}
	}

	public class RectTransform : Component
	{
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta;
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public class AudioSource : Component
	{
		public int plays;

		/// <summary>
		/// Play only counts its calls; no sound is played.
		/// </summary>
		public void Play()
		{
			plays++;
		}
	}

	public class TextMesh : Component
	{
		public string text;
	}

	public class Sprite : Object
	{
	}

	/// <summary>
	/// A ray from (x, y, camera z) along +z: one pixel is one world unit.
	/// </summary>
	public class Camera : Component
	{
		public RenderTexture targetTexture;

		public static Camera main => GameObject.all.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);

		public Ray ScreenPointToRay(Vector3 p)
		{
			return new Ray(new Vector3(p.x, p.y, transform.position.z), new Vector3(0, 0, 1));
		}

		/// <summary>
		/// Render has an empty body, so nothing is drawn, unlike Unity's Camera.Render.
		/// </summary>
		public void Render()
		{
		}
	}

	public record struct Vector2(float x, float y)
	{
		public static Vector2 zero => new Vector2(0, 0);

		public static float Dot(Vector2 a, Vector2 b)
		{
			return a.x * b.x + a.y * b.y;
		}
	}

	public record struct Vector3(float x, float y, float z)
	{
		public static Vector3 one => new Vector3(1, 1, 1);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

		internal float this[int i] => i == 0 ? x : i == 1 ? y : z;
	}

	public record struct Color(float r, float g, float b, float a);

	public record struct Rect(float x, float y, float width, float height);

	public record struct Ray(Vector3 origin, Vector3 direction);

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
	}

	public static class Physics
	{
		/// <summary>
		/// The nearest enabled BoxCollider on an active object that the ray enters.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hit)
		{
			hit = default;
			float best = float.MaxValue;
			foreach (GameObject g in GameObject.all.Where(g => g.activeInHierarchy))
				foreach (BoxCollider b in g.components.OfType<BoxCollider>().Where(b => b.enabled))
				{
					Vector3 low = b.transform.position + b.center - b.size * 0.5f;
					float enter = float.MinValue, exit = float.MaxValue;
					for (int i = 0; i < 3; i++)
					{
						float o = ray.origin[i], d = ray.direction[i], l = low[i], h = l + b.size[i];
						if (d == 0)
						{
							if (o < l || o > h)
								exit = float.MinValue;
							continue;
						}
						float t1 = (l - o) / d, t2 = (h - o) / d;
						enter = Math.Max(enter, Math.Min(t1, t2));
						exit = Math.Min(exit, Math.Max(t1, t2));
					}
					if (enter >= 0 && enter <= exit && enter < best)
					{
						best = enter;
						hit.collider = b;
						hit.point = ray.origin + ray.direction * enter;
					}
				}
			return hit.collider != null;
		}
	}

	public static class Mathf
	{
		public static float Round(float f) => (float)Math.Round(f);
		public static int RoundToInt(float f) => (int)Math.Round(f);
		public static float Min(float a, float b) => Math.Min(a, b);
	}
}
