/*
 * Loads the "chess" scene on the 121st frame.
 */
using UnityEngine;

public class Enter : MonoBehaviour {

	int frame = 0;

	void Update () {
		frame++;
		if (frame > 120)
			Application.LoadLevel("chess");
	}
}
