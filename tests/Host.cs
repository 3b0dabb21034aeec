using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the example's scenes through the stand-in's frames, behind the licence check: a chess
/// scene's engine is driven by a ConsoleIO on an inactive object, whose Update is called each frame.
/// </summary>
public abstract class Host {
	protected ConsoleIO io;
	protected StringWriter log = new StringWriter();

	static readonly (FieldInfo field, object value)[] initial = typeof(Game).Assembly.GetTypes()
		.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
		.Where(f => !f.IsLiteral && !f.IsInitOnly).Select(f => (f, f.GetValue(null))).ToArray();

	/// <summary>
	/// A new start: no objects, and the scripts' static fields as they first stood.
	/// </summary>
	protected Host () {
		Engine.Reset();
		foreach ((FieldInfo field, object value) in initial)
			field.SetValue(null, value is Array a ? a.Clone() : value is System.Collections.IList ? Activator.CreateInstance(field.FieldType) : value);
		Scenes.Register();
		Console.SetOut(log);
	}

	protected void Frame (int n = 1) {
		for (int i = 0; i < n; i++) {
			Engine.Frame();
			if (io != null)
				Engine.Call(io, "Update");
		}
	}

	protected void RunUntil (Func<bool> done) {
		for (int i = 0; i < 20000 && !done(); i++) {
			Frame();
			Thread.Sleep(1);
		}
		Assert.True(done(), log.ToString());
	}

	/// <summary>
	/// Presses a login button, runs the enter scene into the chess scene, and with engine starts one.
	/// </summary>
	protected void Chess (string button, bool engine = false) {
		GameObject g = new GameObject("Login");
		g.SetActive(false);
		typeof(Login).GetMethod(button).Invoke(Scenes.Add<Login>(g), null);
		Frame();
		Assert.NotNull(GameObject.Find("Enter"));
		Frame(122);
		Assert.NotNull(GameObject.Find("Board"));
		if (engine) {
			g = new GameObject("ConsoleIO");
			g.SetActive(false);
			io = Scenes.Add<ConsoleIO>(g);
			RunUntil(() => ConsoleIO.isUcciOk);
		}
	}

	protected void Click (float x, float y) {
		Input.mousePosition = new Vector3(x, y, 0);
		Input.pressed = 0;
		Frame();
	}

	protected static string Fen () {
		return new string(Position.ToFen());
	}

	/// <summary>
	/// A square or move in the engine's notation, such as "h2" or "h2e2".
	/// </summary>
	protected static int Sq (string square) {
		return Position.COORD_XY(square[0] - 'a' + 3, 12 - (square[1] - '0'));
	}

	protected static int Mv (string move) {
		return Sq(move.Substring(0, 2)) + (Sq(move.Substring(2)) << 8);
	}

	protected static Vector3 At (int piece) {
		return GameObject.Find(string.Empty + piece).transform.position;
	}

	/// <summary>
	/// The engines this process started that still run.
	/// </summary>
	protected static int Engines () {
		return Directory.GetDirectories("/proc").Count(d => {
			try {
				string s = File.ReadAllText(d + "/stat");
				string[] rest = s.Substring(s.LastIndexOf(')') + 2).Split(' ');
				return s.Contains("(fairy-stockfish)") && rest[0] != "Z" && rest[1] == Environment.ProcessId.ToString();
			} catch (Exception) {
				return false;
			}
		});
	}
}
