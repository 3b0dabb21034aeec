/*
 * Builds each scene from bare GameObjects. Register maps the three level names to builder methods,
 * and Application.EndFrame runs the chosen builder after removing the old root objects that were
 * not kept. Go and Add make the objects and components; Login, Chess and NewMessage fill the
 * scripts' public fields, using reflection for every AudioSource field of Sound and every
 * GameObject field of UI.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part: builds the scenes that Unity would load, from plain GameObjects carrying the
/// components, names and public fields the scripts use (no art), and registers them for LoadLevel.
/// </summary>
public static class Scenes {

	public static void Register () {
		Application.levels["login"] = Login;
		Application.levels["enter"] = () => Add<Enter>(Go("Enter"));
		Application.levels["chess"] = Chess;
	}

	public static GameObject Go (string name, GameObject parent = null, bool active = true) {
		GameObject g = new GameObject(name);
		// A null parent passes null to SetParent, so the object stays a root; activity is set
		// after parenting, and an active child still counts as inactive under an inactive parent.
		g.transform.SetParent(parent?.transform);
		g.SetActive(active);
		return g;
	}

	public static T Add<T> (GameObject g) where T : Component {
		return (T)g.AddComponent(typeof(T));
	}

	static Text Label (string name, GameObject parent = null) {
		return Add<Text>(Go(name, parent));
	}

	/// <summary>
	/// A message box: "Text", and "ButtonList" holding "PositiveButton" (with its "Text") and "NegativeButton".
	/// </summary>
	static Message NewMessage () {
		GameObject g = Go("Message");
		Add<RectTransform>(g);
		Label("Text", g);
		GameObject list = Go("ButtonList", g);
		Label("Text", Go("PositiveButton", list));
		Go("NegativeButton", list);
		return Add<Message>(g);
	}

	static void Login () {
		Text info = Label("info");
		CheckUpdate check = Add<CheckUpdate>(Go("CheckUpdate"));
		check.message = NewMessage();
		check.info = info;
		Login login = Add<Login>(Go("Login"));
		login.SingePlayerGameButton = Add<Button>(Go("SingePlayerGameButton"));
		login.EndGameButton = Add<Button>(Go("EndGameButton"));
		login.DoublePlayerGameButton = Add<Button>(Go("DoublePlayerGameButton"));
		login.PlaceGameButton = Add<Button>(Go("PlaceGameButton"));
		login.DontDestroyOnLoadObject = Go("ConsoleIO");
		login.image = Add<Image>(Go("image"));
		login.image.sprite = new Sprite();
		login.ads = new[] { new Sprite(), new Sprite() };
		login.info = info;
		login.pageView = Add<PageView>(Go("PageView"));
		login.pageView.item = Go("item");
		Add<Image>(login.pageView.item);
	}

	static void Chess () {
		GameObject camera = Go("Camera");
		camera.transform.position = new Vector3(0, 0, -10);
		Add<Camera>(camera);
		GameObject board = Go("Board");
		// The box spans x -4.5..4.5 and y -0.5..9.5, which covers the piece centres at x -4..4 and
		// y 0..9. It lies at z 0.4..0.6, behind the pieces' colliders at z -0.2..0.2, so a ray
		// from the camera at z -10 reaches a piece first.
		board.transform.position = new Vector3(0, 4.5f, 0.5f);
		Add<BoxCollider>(board).size = new Vector3(9, 10, 0.2f);
		GameObject box = Go("PieceBox");
		// The box is parked far off the board with its collider disabled, so no ray hits it until
		// a script enables it.
		box.transform.position = new Vector3(1000, 1000, 10);
		BoxCollider boxCollider = Add<BoxCollider>(box);
		boxCollider.size = new Vector3(2, 7, 0.1f);
		boxCollider.enabled = false;
		// Each of the pieces 16..47 gets a parent named by its number, which Position.AddPiece
		// finds and moves. The collider child follows that parent.
		for (int i = 16; i < 48; i++)
			Add<BoxCollider>(Go("qizi", Go(string.Empty + i))).size = new Vector3(0.9f, 0.9f, 0.4f);

		GameObject sound = Go("Sound");
		Sound s = Add<Sound>(sound);
		foreach (FieldInfo f in typeof(Sound).GetFields().Where(f => f.FieldType == typeof(AudioSource)))
			f.SetValue(s, Add<AudioSource>(sound));

		UI ui = Add<UI>(Go("UI"));
		foreach (FieldInfo f in typeof(UI).GetFields().Where(f => f.FieldType == typeof(GameObject)))
			f.SetValue(ui, Go(f.Name, null, f.Name == "Menu" || f.Name.Contains("Button") || f.Name.Contains("Text")));
		ui.MoveNum = Add<Text>(ui.MoveNumText);
		ui.MoveTime = Add<Text>(ui.MoveTimeText);
		Add<TextMesh>(ui.CanJuNum);
		ui.message = NewMessage();
		Label("RedText", ui.NewPanel);
		Label("BlackText", ui.NewPanel);
		Label("FirstText", ui.PlacePanel);
		Label("RedText", ui.PlacePanel);
		Label("BlackText", ui.PlacePanel);

		Level level = Add<Level>(Go("Level"));
		level.levels = new Spinner[2];
		for (int i = 0; i < 2; i++) {
			GameObject g = Go("Spinner");
			level.levels[i] = Add<Spinner>(g);
			level.levels[i].choice = Label("Text", Go("Button", g));
			level.levels[i].listView = Go("listView", g);
			level.levels[i].item = Go("item", g);
			Label("Text", level.levels[i].item);
		}
		Add<SingePlayerGame>(Go("Game"));
	}
}
