using UnityEngine;

public class Enter : MonoBehaviour {

	int f = 0;

	/// <summary>
	/// Waits 120 frames before loading the chess scene, so the delay depends on frame rate.
	/// </summary>
	void Update () {
		f++;
		if (f > 120)
			Application.LoadLevel("chess");
	}
}
