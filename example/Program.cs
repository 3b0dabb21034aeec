using UnityEngine;

/// <summary>
/// Starts the game at the login scene and runs the frames until the game quits.
/// </summary>
public static class Program {

	public static void Main () {
		Scenes.Register();
		Application.LoadLevel("login");
		Engine.Run();
	}
}
