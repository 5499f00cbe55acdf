// Stand-in for the Unity engine's scene objects (UnityEngine): not Unity, only what the project's
// scripts call, with no renderer and no physics. Engine runs the frames as Unity's player loop
// would: Awake, OnEnable, Start, Update, OnDisable and OnDestroy are called by reflection.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		private static bool Alive(Object o)
		{
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		// A destroyed object equals null, as in Unity.
		public static bool operator ==(Object a, Object b)
		{
			return Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return this == other as Object;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static GameObject Instantiate(GameObject original, Transform parent)
		{
			return Engine.Copy(original, parent, null, null);
		}

		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return Engine.Copy(original, parent, position, rotation);
		}

		// Destroys at the end of the frame, or after delay seconds.
		public static void Destroy(GameObject obj, float delay = 0f)
		{
			// Only a GameObject can be destroyed here; Unity's Destroy also takes a single
			// component or an asset.
			Engine.pending.Add(new KeyValuePair<GameObject, float>(obj, Time.time + delay));
		}

		public static T[] FindObjectsOfType<T>() where T : Component
		{
			return (T[])FindObjectsOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(System.Type type)
		{
			List<Component> found = Engine.all.FindAll(c => type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy);
			System.Array result = System.Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
			{
				result.SetValue(found[i], i);
			}
			return (Object[])result;
		}
	}

	public class GameObject : Object
	{
		public Transform transform;
		internal List<Component> components = new List<Component>();
		internal bool active = true;

		public GameObject(string name = "GameObject")
		{
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
		}

		public bool activeSelf
		{
			get
			{
				return active;
			}
		}

		public bool activeInHierarchy
		{
			get
			{
				return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
			}
		}

		public void SetActive(bool value)
		{
			active = value;
			transform.RefreshTree();
		}

		// Adding a Transform kind (RectTransform) replaces the transform.
		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			if (component is Transform)
			{
				Transform old = transform;
				transform = component as Transform;
				transform.CopyFrom(old);
				transform.SetParent(old.parent, false);
				old.SetParent(null, false);
				foreach (Transform child in old.children.ToArray())
				{
					child.SetParent(transform, false);
				}
				return component;
			}
			components.Add(component);
			Engine.all.Add(component);
			component.Refresh();
			return component;
		}

		public T GetComponent<T>() where T : class
		{
			if (transform is T)
			{
				return transform as T;
			}
			foreach (Component component in components)
			{
				if (component is T)
				{
					return component as T;
				}
			}
			return null;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		internal bool awoken, started, enabledState;
		private static Dictionary<string, MethodInfo> _messages = new Dictionary<string, MethodInfo>();

		public Transform transform
		{
			get
			{
				return gameObject.transform;
			}
		}

		public T GetComponent<T>() where T : class
		{
			return gameObject.GetComponent<T>();
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			List<T> found = new List<T>();
			Collect(transform, found);
			return found.ToArray();
		}

		private static void Collect<T>(Transform node, List<T> found) where T : Component
		{
			if (!node.gameObject.activeInHierarchy)
			{
				return;
			}
			foreach (Component component in node.gameObject.components)
			{
				if (component is T)
				{
					found.Add(component as T);
				}
			}
			foreach (Transform child in node.children)
			{
				Collect(child, found);
			}
		}

		// Calls a message method (private ones too) the way Unity does.
		internal void Send(string message)
		{
			string key = GetType().FullName + "." + message;
			MethodInfo method;
			if (!_messages.TryGetValue(key, out method))
			{
				for (System.Type type = GetType(); method == null && type != typeof(Component); type = type.BaseType)
				{
					method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
						| BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
				}
				_messages[key] = method;
			}
			if (method != null)
			{
				method.Invoke(this, null);
			}
		}

		// Awake once, then OnEnable or OnDisable as activeInHierarchy changes.
		internal void Refresh()
		{
			if (!awoken && !destroyed && gameObject.activeInHierarchy)
			{
				awoken = true;
				Send("Awake");
			}
			bool on = !destroyed && gameObject.activeInHierarchy;
			if (on != enabledState)
			{
				enabledState = on;
				Send(on ? "OnEnable" : "OnDisable");
			}
		}

		internal Component Clone()
		{
			// MemberwiseClone copies every field, private and unserialized ones too, and the copy
			// shares lists and other reference objects with the original; Unity's Instantiate
			// copies only serialized fields, deeply, and leaves the others at their initial
			// values.
			return (Component)MemberwiseClone();
		}
	}

	/// <summary>
	/// This MonoBehaviour adds nothing: with no enabled flag, a component on an active object
	/// always gets its messages, and there are no coroutines or Invoke, which Unity's has.
	/// </summary>
	public class MonoBehaviour : Component
	{
	}

	public class Transform : Component, IEnumerable
	{
		public Vector3 localPosition;
		/// <summary>
		/// Stored as set and never combined with the parent's, while Unity's rotation is the world
		/// rotation.
		/// </summary>
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		private Transform _parent;
		internal List<Transform> children = new List<Transform>();

		// Translation only: a parent's rotation and scale do not move its children.
		public Vector3 position
		{
			get
			{
				return _parent == null ? localPosition : _parent.position + localPosition;
			}
			set
			{
				localPosition = _parent == null ? value : value - _parent.position;
			}
		}

		public Vector3 eulerAngles
		{
			get
			{
				return rotation.eulerAngles;
			}
			set
			{
				rotation = Quaternion.Euler(value.x, value.y, value.z);
			}
		}

		public Transform parent
		{
			get
			{
				return _parent;
			}
			set
			{
				SetParent(value);
			}
		}

		public void SetParent(Transform parent, bool worldPositionStays = true)
		{
			Vector3 world = position;
			if (_parent != null)
			{
				_parent.children.Remove(this);
			}
			_parent = parent;
			if (parent != null)
			{
				parent.children.Add(this);
			}
			if (worldPositionStays)
			{
				position = world;
			}
			RefreshTree();
		}

		public int childCount
		{
			get
			{
				return children.Count;
			}
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}

		internal void CopyFrom(Transform source)
		{
			localPosition = source.localPosition;
			rotation = source.rotation;
			localScale = source.localScale;
		}

		// Runs Awake, OnEnable and OnDisable on this object and its children as their activity changed.
		internal void RefreshTree()
		{
			foreach (Component component in gameObject.components.ToArray())
			{
				component.Refresh();
			}
			foreach (Transform child in children.ToArray())
			{
				child.RefreshTree();
			}
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
	}

	// The host's side of the player loop: runs frames and empties the scene.
	public static class Engine
	{
		internal static List<Component> all = new List<Component>();
		internal static List<KeyValuePair<GameObject, float>> pending = new List<KeyValuePair<GameObject, float>>();

		public static void RunFrame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			List<Component> running = all.FindAll(c => c.enabledState);
			foreach (Component component in running)
			{
				if (component.enabledState && !component.started)
				{
					component.started = true;
					component.Send("Start");
				}
			}
			foreach (Component component in running)
			{
				if (component.enabledState)
				{
					component.Send("Update");
				}
			}
			foreach (KeyValuePair<GameObject, float> entry in pending.ToArray())
			{
				if (entry.Value <= Time.time)
				{
					pending.Remove(entry);
					DestroyNow(entry.Key);
				}
			}
			Input.EndFrame();
		}

		public static void Clear()
		{
			foreach (Component component in all.ToArray())
			{
				DestroyNow(component.gameObject);
			}
			pending.Clear();
			Time.time = 0f;
		}

		internal static void DestroyNow(GameObject obj)
		{
			if (obj.destroyed)
			{
				return;
			}
			foreach (Transform child in obj.transform.children.ToArray())
			{
				DestroyNow(child.gameObject);
			}
			foreach (Component component in obj.components)
			{
				if (component.enabledState)
				{
					component.enabledState = false;
					component.Send("OnDisable");
				}
				if (component.awoken)
				{
					component.Send("OnDestroy");
				}
				component.destroyed = true;
				all.Remove(component);
			}
			obj.transform.SetParent(null, false);
			obj.destroyed = true;
			obj.transform.destroyed = true;
		}

		// Copies a GameObject with its children and components; references between the copied
		// objects point at the copies, as Unity's serializer does.
		internal static GameObject Copy(GameObject original, Transform parent, Vector3? position, Quaternion? rotation)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(original, map);
			foreach (Object item in map.Values)
			{
				if (item is Component)
				{
					for (System.Type type = item.GetType(); type != typeof(Component); type = type.BaseType)
					{
						foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public
							| BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						{
							Object value = field.GetValue(item) as Object;
							if (!ReferenceEquals(value, null) && map.ContainsKey(value))
							{
								field.SetValue(item, map[value]);
							}
						}
					}
				}
			}
			copy.transform.SetParent(parent, false);
			if (position.HasValue)
			{
				copy.transform.position = position.Value;
				copy.transform.rotation = rotation.Value;
			}
			// Copies stay inactive while they are built; Awake and OnEnable run once all is in place.
			foreach (KeyValuePair<Object, Object> entry in map)
			{
				if (entry.Key is GameObject)
				{
					((GameObject)entry.Value).active = ((GameObject)entry.Key).active;
				}
			}
			copy.transform.RefreshTree();
			return copy;
		}

		private static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(original.name);
			copy.active = false;
			if (original.transform is RectTransform)
			{
				copy.AddComponent<RectTransform>().sizeDelta = ((RectTransform)original.transform).sizeDelta;
			}
			copy.transform.CopyFrom(original.transform);
			map[original] = copy;
			map[original.transform] = copy.transform;
			foreach (Component component in original.components)
			{
				Component clone = component.Clone();
				clone.gameObject = copy;
				clone.awoken = clone.started = clone.enabledState = false;
				copy.components.Add(clone);
				all.Add(clone);
				map[component] = clone;
			}
			foreach (Transform child in original.transform.children)
			{
				GameObject childCopy = CopyTree(child.gameObject, map);
				childCopy.transform.SetParent(copy.transform, false);
			}
			return copy;
		}
	}
}
