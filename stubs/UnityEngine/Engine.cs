// Stand-in for the Unity engine (UnityEngine): the frame loop, the scene registry, input fed by the
// host, coroutines, PlayerPrefs in memory, WWW as a real HTTP GET, and a screen with no renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using StbImageWriteSharp;

namespace UnityEngine
{
	/// <summary>
	/// One frame: Start for each new active behaviour in creation order, then Update for each active
	/// one, then the coroutines that may go on; then a level load or quit asked for in the frame.
	/// </summary>
	public static class Engine
	{
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static List<(MonoBehaviour owner, IEnumerator routine, Func<bool> ready)> routines = new List<(MonoBehaviour, IEnumerator, Func<bool>)>();
		static float time;
		static int frame;

		public static void Run()
		{
			while (!Application.quitted)
			{
				Frame();
				Thread.Sleep(16);
			}
		}

		public static void Frame()
		{
			for (int i = 0; i < behaviours.Count; i++)
				if (!behaviours[i].started && behaviours[i].gameObject.activeInHierarchy)
				{
					behaviours[i].started = true;
					Call(behaviours[i], "Start");
				}
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.started && !b.gameObject.destroyed && b.gameObject.activeInHierarchy)
					Call(b, "Update");
			foreach (var r in routines.ToArray())
				if (r.ready() && routines.Remove(r) && !r.owner.gameObject.destroyed)
					StartCoroutine(r.owner, r.routine);
			time += Time.deltaTime;
			frame++;
			Input.pressed = -1;
			Application.EndFrame();
		}

		/// <summary>
		/// Ends the scene and everything kept over loads, with their coroutines, for a new start.
		/// </summary>
		public static void Reset()
		{
			foreach (GameObject g in GameObject.all.ToArray())
				g.Remove();
			routines.Clear();
			Application.quitted = false;
		}

		internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			try
			{
				if (!routine.MoveNext())
					return;
			}
			catch (Exception e)
			{
				Debug.Log(e);
				return;
			}
			int start = frame;
			float until = time + ((routine.Current as WaitForSeconds)?.seconds ?? 0);
			WWW www = routine.Current as WWW;
			routines.Add((owner, routine, () => frame > start && time >= until && (www == null || www.isDone)));
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			routines.RemoveAll(r => r.owner == owner);
		}

		/// <summary>
		/// Calls a message method such as Start, declared private on the behaviour or a base class,
		/// and logs what it throws, as the frame does.
		/// </summary>
		public static void Call(object target, string method)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m == null)
					continue;
				try
				{
					m.Invoke(target, null);
				}
				catch (TargetInvocationException e)
				{
					Debug.Log(e.InnerException);
				}
				return;
			}
		}
	}

	public static class Application
	{
		/// <summary>
		/// The scenes the host builds, by the names LoadLevel takes.
		/// </summary>
		public static Dictionary<string, Action> levels = new Dictionary<string, Action>();
		public static bool quitted;
		static string level;
		static bool quit, cancel;

		public static string dataPath => AppContext.BaseDirectory;
		public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

		public static void LoadLevel(string name)
		{
			level = name;
		}

		public static void Quit()
		{
			quit = true;
		}

		public static void CancelQuit()
		{
			cancel = true;
		}

		public static void OpenURL(string url)
		{
			Console.WriteLine("OpenURL " + url);
		}

		internal static void EndFrame()
		{
			if (level != null)
			{
				foreach (GameObject g in GameObject.all.Where(g => g.transform.parent == null && !g.keep).ToArray())
					g.Remove();
				string name = level;
				level = null;
				levels[name]();
			}
			if (quit)
			{
				quit = cancel = false;
				foreach (MonoBehaviour b in Engine.behaviours.ToArray())
					Engine.Call(b, "OnApplicationQuit");
				quitted |= !cancel;
			}
		}
	}

	public static class Input
	{
		public static Vector3 mousePosition;
		/// <summary>
		/// The mouse button the host holds down for this frame, -1 for none.
		/// </summary>
		public static int pressed = -1;

		public static bool GetMouseButtonDown(int button)
		{
			return pressed == button;
		}
	}

	public static class Time
	{
		public static float deltaTime => 1 / 60f;
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs = new Dictionary<string, object>();

		public static int GetInt(string key, int defaultValue) => prefs.TryGetValue(key, out object v) ? (int)v : defaultValue;
		public static void SetInt(string key, int value) => prefs[key] = value;
		public static string GetString(string key, string defaultValue) => prefs.TryGetValue(key, out object v) ? (string)v : defaultValue;
		public static void SetString(string key, string value) => prefs[key] = value;
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public class WWW
	{
		static HttpClient client = new HttpClient();
		public string error, text;
		public bool isDone;

		public WWW(string url)
		{
			Task.Run(async () =>
			{
				try
				{
					text = await client.GetStringAsync(url);
				}
				catch (Exception e)
				{
					error = e.Message;
				}
				isDone = true;
			});
		}
	}

	public static class Screen
	{
		public static int width = 1024, height = 640;

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}

	public class RenderTexture : Object
	{
		public static RenderTexture active;

		public RenderTexture(int width, int height, int depth)
		{
		}
	}

	public enum TextureFormat
	{
		RGB24 = 3
	}

	/// <summary>
	/// Blank pixels: there is no renderer to read them from.
	/// </summary>
	public class Texture2D : Object
	{
		int width, height;

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
		}

		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		public void Apply()
		{
		}

		public byte[] EncodeToPNG()
		{
			MemoryStream png = new MemoryStream();
			new ImageWriter().WritePng(new byte[width * height * 3], width, height, ColorComponents.RedGreenBlue, png);
			return png.ToArray();
		}
	}
}
