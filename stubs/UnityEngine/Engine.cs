// Stand-in for the Unity engine's services (UnityEngine): camera, sprites, sound, resources,
// input, time, PlayerPrefs and Debug, with no renderer and no sound device. The host sets the
// screen, registers resources and feeds the input frame by frame.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class SerializeField : System.Attribute
	{
	}

	public class HideInInspector : System.Attribute
	{
	}

	public class Header : System.Attribute
	{
		public Header(string header)
		{
		}
	}

	// Orthographic, looking along z.
	public class Camera : Component
	{
		public float orthographicSize = 5f;
		public int pixelWidth = 1080;
		public int pixelHeight = 1920;

		/// <summary>
		/// Here the first active Camera of any kind counts, while Unity's main camera is the first
		/// enabled one tagged MainCamera.
		/// </summary>
		public static Camera main
		{
			get
			{
				Camera[] cameras = FindObjectsOfType<Camera>();
				return cameras.Length > 0 ? cameras[0] : null;
			}
		}

		private float unitsPerPixel
		{
			get
			{
				return orthographicSize * 2f / pixelHeight;
			}
		}

		public Vector3 ScreenToWorldPoint(Vector3 screen)
		{
			Vector3 center = transform.position;
			return new Vector3(center.x + (screen.x - pixelWidth * 0.5f) * unitsPerPixel,
				center.y + (screen.y - pixelHeight * 0.5f) * unitsPerPixel, screen.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 world)
		{
			Vector3 center = transform.position;
			return new Vector3((world.x - center.x) / (pixelWidth * unitsPerPixel) + 0.5f,
				(world.y - center.y) / (pixelHeight * unitsPerPixel) + 0.5f, world.z - center.z);
		}
	}

	public class SpriteRenderer : Component
	{
		public Color color = Color.white;
	}

	public class PolygonCollider2D : Component
	{
		private Vector2[][] _paths = new Vector2[0][];

		public int pathCount
		{
			get
			{
				return _paths.Length;
			}
		}

		public Vector2[] GetPath(int index)
		{
			return _paths[index];
		}

		public void SetPath(int index, Vector2[] points)
		{
			Vector2[][] paths = new Vector2[Mathf.Max(_paths.Length, index + 1)][];
			_paths.CopyTo(paths, 0);
			paths[index] = points;
			_paths = paths;
		}
	}

	public class AudioClip : Object
	{
		public AudioClip(string name)
		{
			this.name = name;
		}
	}

	// Prints what it plays.
	public class AudioSource : Component
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;

		public void Play()
		{
			Debug.Log("[" + gameObject.name + "] plays " + clip.name + (loop ? " looped" : "")
				+ " (volume " + volume.ToString("0.##") + ", pitch " + pitch.ToString("0.##") + ")");
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			Debug.Log("[" + gameObject.name + "] plays " + clip.name
				+ " (volume " + volumeScale.ToString("0.##") + ", pitch " + pitch.ToString("0.##") + ")");
		}
	}

	public class TextAsset : Object
	{
		public string text;

		public TextAsset(string text)
		{
			this.text = text;
		}
	}

	public static class Resources
	{
		private static Dictionary<string, Object> _registered = new Dictionary<string, Object>();

		// The host registers the scene's prefabs here.
		public static void Register(string path, Object obj)
		{
			_registered[path] = obj;
		}

		// A registered object, else Resources/<path>.txt beside the program, else null.
		public static Object Load(string path)
		{
			Object obj;
			if (_registered.TryGetValue(path, out obj))
			{
				return obj;
			}
			string file = Path.Combine(System.AppContext.BaseDirectory, "Resources", path + ".txt");
			return File.Exists(file) ? new TextAsset(File.ReadAllText(file)) : null;
		}
	}

	public enum KeyCode
	{
		Escape,
	}

	// Set by the host before each frame; presses and releases last one frame.
	public static class Input
	{
		public static Vector3 mousePosition;
		public static bool mouseDown, mouseHeld, mouseUp, escapeDown;

		/// <summary>
		/// Only button 0 answers here; Unity also reports the right and middle buttons.
		/// </summary>
		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && mouseDown;
		}

		public static bool GetMouseButton(int button)
		{
			return button == 0 && mouseHeld;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && mouseUp;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return key == KeyCode.Escape && escapeDown;
		}

		internal static void EndFrame()
		{
			mouseDown = mouseUp = escapeDown = false;
		}
	}

	public static class Time
	{
		public static float deltaTime;
		public static float time;
	}

	// Kept in one file beside the program, written on every change.
	public static class PlayerPrefs
	{
		private static string _file = Path.Combine(System.AppContext.BaseDirectory, "PlayerPrefs.txt");
		private static Dictionary<string, string> _values;

		private static Dictionary<string, string> values
		{
			get
			{
				if (_values == null)
				{
					_values = new Dictionary<string, string>();
					if (File.Exists(_file))
					{
						foreach (string line in File.ReadAllLines(_file))
						{
							string[] pair = line.Split('\t');
							_values[pair[0]] = pair[1];
						}
					}
				}
				return _values;
			}
		}

		public static bool HasKey(string key)
		{
			return values.ContainsKey(key);
		}

		public static string GetString(string key, string defaultValue = "")
		{
			string value;
			return values.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return int.Parse(GetString(key, defaultValue.ToString()));
		}

		public static void SetString(string key, string value)
		{
			values[key] = value;
			// Unity keeps changes in memory until Save or quit, while this rewrites the whole file
			// on each change.
			Save();
		}

		public static void SetInt(string key, int value)
		{
			SetString(key, value.ToString());
		}

		public static void DeleteAll()
		{
			values.Clear();
			Save();
		}

		public static void Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> pair in values)
			{
				lines.Add(pair.Key + "\t" + pair.Value);
			}
			File.WriteAllLines(_file, lines);
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			System.Console.WriteLine(message);
		}
	}
}
