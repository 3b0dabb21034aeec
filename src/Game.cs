/*
 * Keeps the board's scene state and moves play between mouse input, the Position rules model, the
 * engine and the piece animation. Each frame, Update marks the last moved piece and advances an
 * animation prepared by MoveAnimation. It then runs a deferred SwitchGo once that animation ends
 * and handles clicks for picking up, dropping and capturing pieces, or, in mode 1, placing pieces
 * freely. Squares are converted between world units and Position indices, which keep the file in
 * the low four bits and the rank above them, with optional mirroring. SwitchGo, SubclassStart and
 * the network methods are empty hooks for subclasses.
 */
using UnityEngine;

public class Game : MonoBehaviour {

	public static bool isBlackComputer = true;
	public static bool isRedComputer = false;
    public static int depth = 8;
	public static Game instance;
	public static bool isSelect = false;
	public static Transform selectQiZi;
	public static Vector3 selectQiZiPosition;
	public static Ray ray;
	public static RaycastHit hit;
	public static bool isGameOver = false;
	public const float z = -2;
	/// <summary>
	/// Compared with Position.sdPlayer to decide whether the local player may pick up a piece; 2
	/// allows either side.
	/// </summary>
	public static int myColor = 0;
	public static bool isNetWorkGame = false;
	/// <summary>
	/// Mode 1 is free placement through the PieceBox. Mode 2 fixes the engine depth at 8.
	/// </summary>
	public static int mode = 0;
	public static int CanJuIndex = 0;
	public static bool isMirror = false;
	public static bool computerThinking = false;

	/// <summary>
	/// ComputerGo sets isMove after MoveAnimation has filled moveQiZi, destination and moveSpeed.
	/// isSwitch holds SwitchGo back until that animation is over.
	/// </summary>
	public static bool isMove = false;
	public static bool isSwitch = false;
	public static Transform moveQiZi;
	public static Transform eatQiZi;
	public static Vector3 moveSpeed;
	public static Vector3 destination;
	/// <summary>
	/// Only records the move; Update does the animation once isMove is set. moveSpeed is the whole
	/// displacement, so with the factor 3 in Update the trip takes about a third of a second.
	/// Clearing eatQiZi on a plain move stops an earlier capture target from being hidden again.
	/// </summary>
	public void MoveAnimation(GameObject g, Vector3 dst, bool isEat)
	{
		if (isEat)
		{
			Sound.moveSound = Sound.soundName.eat;
		}
		else
		{
			Sound.moveSound = Sound.soundName.go;
			eatQiZi = null;
		}
		moveQiZi = g.transform;
		destination = dst;
		moveSpeed = dst - g.transform.position;
	}

	// Use this for initialization
	void Start () {
		instance = this;
		Position.init ();
		SubclassStart ();
	}
	
	public virtual void SubclassStart () {

	}

    int nMoveNum = 0;
    public static Transform MovedPiece;
	// Update is called once per frame
	void Update () {
        // Comparing move counts means the marker lookup runs only after a new move. The piece
        // number on the destination square doubles as the piece's GameObject name.
        if (Position.nMoveNum != nMoveNum)
        {
            int mv = Position.GetLastMove();
            if (mv > 0)
            {
                int xy = Position.DST(mv);
                int pieceType = Position.ucpcSquares[xy];
                MovedPiece = GameObject.Find(string.Empty + pieceType).transform.FindChild("qizi");
                nMoveNum = Position.nMoveNum;
            }
        }
        if (MovedPiece != null)
        {
            UI.instance.MovedPiece.transform.position = MovedPiece.position;
        }
		if (isMove) {
			Vector3 speed = moveSpeed * Time.deltaTime * 3;
			// Keeps stepping while the point after this step is still short of the destination
			// along the move direction. The step that would overshoot instead snaps the piece into
			// place, hides any captured piece at z 10 and plays the sound.
			if(Vector2.Dot(moveSpeed, destination - moveQiZi.position - speed) > 0)
			{
				moveQiZi.position = new Vector3(moveQiZi.position.x, moveQiZi.position.y, -0.5f);
				moveQiZi.eulerAngles = new Vector3(-5, 0, 0);
				moveQiZi.Translate (speed);
			}else{
				if(eatQiZi != null)
				{
					eatQiZi.position = new Vector3(0, 0, 10);
				}
				moveQiZi.position = destination;
				moveQiZi.eulerAngles = new Vector3(0, 0, 0);
				Sound.instance.Play(Sound.moveSound);
				isMove = false;
			}
		}
		// SwitchGo and clearing computerThinking both wait until no animation is running.
		if (isSwitch && !isMove)
		{
			isSwitch = false;
			SwitchGo();
			computerThinking = false;
		}
		if (!isGameOver) {
			if (Input.GetMouseButtonDown (0)) {// 鼠标按键左键
					ray = Camera.main.ScreenPointToRay (Input.mousePosition);
					// The ray origin is moved to where the ray meets z = -1.5, between the held
					// piece at z = -2 and the board at z = 0, so the cast starts past the held
					// piece.
					if (isSelect) {
						ray.origin = RaycastToPlane (ray, -1.5f);
						if (mode == 1)
							GameObject.Find ("PieceBox").GetComponent<BoxCollider> ().enabled = true;
					}
					if (Physics.Raycast (ray, out hit)) {
						Transform t = hit.collider.transform;
						if (t.name == "qizi") {
							// Piece numbers are split at 31.5, so the sign of clickedSide tells the
							// side. A product below zero means the clicked piece is an opponent of
							// the selected one, so this is a capture attempt.
							float clickedSide = int.Parse (t.parent.name) - 31.5f;
							float selectedSide = 0;
							if (isSelect)
								selectedSide = int.Parse (selectQiZi.name) - 31.5f;
							if (isSelect && clickedSide * selectedSide < 0) {
								int mv = PointToMv (selectQiZiPosition, t.parent.position);
								if (isLegalMove (mv, t.parent.position)) {
									// By this point isLegalMove has already set the selected piece
									// down and made the move. Only after that is the captured
									// piece sent to z 10.
									t.parent.position = new Vector3(0, 0, 10);
									Sound.instance.Play(Sound.soundName.eat);
								}
							} else {
								// Clicking a piece of the same side while holding one swaps the
								// selection, and the old piece goes back to its square.
								if (isSelect) {
									selectQiZi.position = selectQiZiPosition;
									selectQiZi.eulerAngles = new Vector3 (0, 0, 0);
									selectQiZi = t.parent;
									selectQiZiPosition = selectQiZi.position;
									selectQiZi.eulerAngles = new Vector3 (20, 0, 0);
								} else if (mode == 1 || (clickedSide < 0 && Position.sdPlayer == 0) || (clickedSide > 0 && Position.sdPlayer == 1)) {
									if (myColor == Position.sdPlayer || myColor == 2) {
										selectQiZi = t.parent;
										selectQiZiPosition = selectQiZi.position;
										selectQiZi.position = new Vector3 (selectQiZi.position.x, selectQiZi.position.y, z);
										selectQiZi.eulerAngles = new Vector3 (20, 0, 0);
										Sound.instance.Play (Sound.soundName.select);
										UI.instance.point.transform.position = selectQiZiPosition + new Vector3(0,0,0.3f);
										isSelect = true;
									}
								}
							}
						}

						if (isSelect) {
							if (t.name == "Board" && isSelect) {
								// Board hits are rounded to whole units, one unit per square.
								Vector3 position = new Vector3 (Mathf.Round (hit.point.x), Mathf.Round (hit.point.y), 0);
								int mv = PointToMv (selectQiZiPosition, position);
								if (isLegalMove (mv, position)) {
									Sound.instance.Play (Sound.soundName.go);
								}
							}
							if (mode == 1 && t.name == "PieceBox") {
								int pieceType = int.Parse (selectQiZi.name);
								// Piece numbers that are multiples of 16 are never put into the
								// box.
								if (pieceType % 16 != 0) {
									selectQiZi.position = new Vector3 (0, 0, 10);
									selectQiZi.eulerAngles = new Vector3 (0, 0, 0);
									int piece = Position.ucsqPieces [pieceType];
									if (piece > 0)
										Position.AddPiece (piece, pieceType, true);
									isSelect = false;
									GameObject.Find ("PieceBox").GetComponent<BoxCollider> ().enabled = false;
									UI.ShowPieceBox ();
								}
							}
						}
					}
				} else if (isSelect) {
					ray = Camera.main.ScreenPointToRay (Input.mousePosition);
					selectQiZi.position = RaycastToPlane (ray, z);
				}
				// With nothing selected, the marker is pushed to z +10, the same depth used for
				// hidden pieces.
				if(!isSelect)
				    UI.instance.point.transform.position = selectQiZiPosition + new Vector3(0,0,10);
			if (Input.GetMouseButtonDown (1) && isSelect) {// 鼠标按键右键
					selectQiZi.position = selectQiZiPosition;
					selectQiZi.eulerAngles = new Vector3 (0, 0, 0);
					isSelect = false;
			}
		}
	}

	/// <summary>
	/// Converts a hit point to a square the same way PointToMv does. isQiZi treats a result above 0
	/// as a piece.
	/// </summary>
	public int GetQiZi(float xhit, float yhit)
	{
		int x = xMirror(Mathf.RoundToInt(xhit)) + 7;
		int y = 12 - yMirror(Mathf.RoundToInt(yhit));
		return Position.ucpcSquares[Position.COORD_XY(x, y)];
	}

	public bool isQiZi(RaycastHit hit)
	{
		Transform t = hit.collider.transform;
		if (t.name == "Board") {
			int i = GetQiZi(hit.point.x, hit.point.y);
			if (i>0)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Also carries out the drop. In normal play it makes the move through PersonGo and sets the
	/// piece down only if that succeeds. An mv of 0 means the source square itself, which puts the
	/// piece back. In mode 1, for any square LegalPosition accepts, AddPiece is called with true
	/// for the piece's old square and for any piece on dst, then with false to add it at dst.
	/// </summary>
	public bool isLegalMove(int mv, Vector3 v)
	{
		if (mode == 1)
		{
			GameObject.Find("PieceBox").GetComponent<BoxCollider>().enabled = false;
			if (mv == 0)
			{
				selectQiZi.position = v;
				selectQiZi.eulerAngles = new Vector3(0, 0, 0);
				isSelect = false;
			}
			else{
				int dst = Position.DST(mv);
				int pieceType = int.Parse(selectQiZi.name);
				if (Position.LegalPosition(pieceType, dst))
				{
					selectQiZi.position = v;
					selectQiZi.eulerAngles = new Vector3(0, 0, 0);
					isSelect = false;

					int piece = Position.ucsqPieces[pieceType];
					if (piece > 0)
						Position.AddPiece(piece, pieceType, true);
					int piece2 = Position.ucpcSquares[dst];
					if (piece2 > 0)
						Position.AddPiece(dst, piece2, true);
					Position.AddPiece(dst, pieceType, false);
					return true;
				}
			}
			return false;
		}
		if (Position.LegalMove (mv)) {
			if (PersonGo(mv))
			{
				selectQiZi.position = v;
				selectQiZi.eulerAngles = new Vector3(0, 0, 0);
				isSelect = false;
				return true;
			}
		}else if (mv == 0) {
			selectQiZi.position = v;
			selectQiZi.eulerAngles = new Vector3(0, 0, 0);
			isSelect = false;
		}
		return false;
	}

	static int GetX(int sq) {
		return (sq & 15);
	}
	
	static int GetY(int sq) {
		return (sq >> 4);
	}
	
	/// <summary>
	/// The world x range is centred on 0, so mirroring negates x and maps rank y to 9 - y.
	/// </summary>
	public static int xMirror(int x)
	{
		return isMirror ? -x : x;
	}

	public static int yMirror(int y)
	{
		return isMirror ? 9 - y : y;
	}

	/// <summary>
	/// Packs a move as src + dst * 256. World x is shifted by 7 and y is flipped as 12 - y, so
	/// without mirroring the point (-4, 0) gives file 3, rank 12. Returns 0 when both points land
	/// on the same square.
	/// </summary>
	public int PointToMv(Vector3 p1, Vector3 p2)
	{
		int mv = 0;
		int x1 = xMirror(Mathf.RoundToInt(p1.x)) + 7;
		int x2 = xMirror(Mathf.RoundToInt(p2.x)) + 7;
		int y1 = 12 - yMirror(Mathf.RoundToInt(p1.y));
		int y2 = 12 - yMirror(Mathf.RoundToInt(p2.y));
		int src = Position.COORD_XY (x1, y1);
		int dst = Position.COORD_XY (x2, y2);
		if (src != dst) {
			mv = src + (dst << 8);
		}
		return mv;
	}

	/// <summary>
	/// GetMv and GetPcCaptured are read after UndoMakeMove, for the move just taken back. MovePiece
	/// slides the piece from dst back to src by raycasts, and any captured piece reappears on dst.
	/// </summary>
	public void Undo()
	{
		Position.UndoMakeMove();
		int mv = Position.GetMv();
		int qizi = Position.GetPcCaptured();
		int src = Position.SRC(mv);
		int dst = Position.DST(mv);
		int X1 = GetX(dst) - 7;
		int Y1 = 12 - GetY(dst);
		int X2 = GetX(src) - 7;
		int Y2 = 12 - GetY(src);
		MovePiece(X1, Y1, X2, Y2);
		if (qizi > 0)
			GameObject.Find(string.Empty + qizi).transform.position = new Vector3(xMirror(X1),yMirror(Y1),0);
	}

	/// <summary>
	/// Returns false when Position rejects the move. Otherwise it plays mate or check sounds and
	/// calls SwitchGo at once, because a dragged move sets no isMove animation.
	/// </summary>
	bool PersonGo(int mv)
	{
		if (!Position.MakeMove (mv))
		    return false;
		if (Position.IsMate())
		{
			Debug.Log("绝杀");
			Sound.instance.Play(Sound.soundName.juesha);
			isGameOver = true;
		}
		else if (Position.isJiangJun())
		{
			Sound.instance.Play(Sound.soundName.danger);
		}
		SwitchGo ();
		return true;
	}

	public void ShowStep()
	{
		UI.instance.MoveNum.text = "步数：" + (Position.nMoveNum - 1);
	}

	public virtual void SwitchGo () {

	}

	public virtual void TurnToNetWorkPlayer ()
	{
	}
    /// <summary>
    /// Sends the batch option, the position as FEN with fixed trailing fields, any banned move and
    /// then the search depth. ConsoleIO.Update reads the engine's reply.
    /// </summary>
    public static void TurnToComputer()
    {
        if (!isGameOver)
        {
            computerThinking = true;
            ConsoleIO.LineInput("setoption batch on");
            Debug.Log(new string(Position.ToFen()));
            ConsoleIO.LineInput("position fen " + new string(Position.ToFen()) + " - - 0 1");
            if (ConsoleIO.isbanmoves && ConsoleIO.bestmove != string.Empty)
            {
                ConsoleIO.LineInput("banmoves " + ConsoleIO.bestmove);
                Debug.Log("禁手:" + ConsoleIO.bestmove);
            }
            if (mode == 2)
                ConsoleIO.LineInput("go depth 8");
            else
                ConsoleIO.LineInput("go depth " + depth);
        }
    }

	public void ComputerGo(int start, int end)
	{
		// MovePiece runs first because it reads the pieces on both squares before MakeMove changes
		// them.
		MovePiece(start, end);
		if(Position.MakeMove (start + (end<<8)))
		{
			// When RepStatus(3) returns 5, the move is taken back and the engine is asked again
			// with that move banned. The animation prepared above never starts because isMove
			// stays false.
			if (Position.RepStatus (3) == 5) {
				Position.UndoMakeMove ();
				ConsoleIO.isbanmoves = true;
				TurnToComputer();
				return;
			}
			isMove = true;
		}else return;
		if (Position.IsMate()) {
			Debug.Log("绝杀");
			Sound.instance.Play(Sound.soundName.juesha);
			isGameOver = true;
		}
		else if (Position.isJiangJun())
		{
			Sound.instance.Play(Sound.soundName.danger);
		}
		// SwitchGo is deferred through isSwitch so it runs only after the animation finishes.
		isSwitch = true;
	}

	public virtual void NetWorkPlayerGo(int start, int end)
	{
	}

	/// <summary>
	/// Does nothing when the source square is empty. Piece numbers are used as GameObject names to
	/// find both the moving piece and the captured one.
	/// </summary>
	public void MovePiece(int sqSrc, int sqDst)
	{
		int pieceType = Position.ucpcSquares[sqSrc];
		if (pieceType != 0) {
			int piece = Position.ucpcSquares[sqDst];
			bool isEat = piece != 0;
			if(isEat)
			{
				eatQiZi = GameObject.Find(string.Empty+piece).transform;
			}
			int x = Position.FILE_X(sqDst) - 7;
			int y = 12 - Position.RANK_Y (sqDst);
			MoveAnimation(GameObject.Find(string.Empty+pieceType), new Vector3(xMirror(x), yMirror(y), 0), isEat);
		}
	}

	/// <summary>
	/// Finds pieces by casting along +z from z = -1 at the two world points instead of reading
	/// Position. A piece found at the target is hidden at z 10 as a capture.
	/// </summary>
	public void MovePiece(int x1, int y1, int x2, int y2)
	{
		x1 = xMirror (x1);
		x2 = xMirror (x2);
		y1 = yMirror (y1);
		y2 = yMirror (y2);
		Ray ray = new Ray (new Vector3 (x1, y1, -1), new Vector3 (0, 0, 1));
		RaycastHit hit;
		if (Physics.Raycast (ray, out hit)) {
			Transform t = hit.collider.transform;
			if (t.name == "qizi"){
				ray.origin = new Vector3(x2, y2, -1);
				if (Physics.Raycast(ray, out hit))
				{
					if(hit.collider.transform.name == "qizi")
					{
						Sound.instance.Play(Sound.soundName.eat);
						hit.collider.transform.parent.position = new Vector3(0, 0, 10);
					}else
					{
						Sound.instance.Play(Sound.soundName.go);
					}
				}
				t.parent.position = new Vector3(x2, y2, 0);
			}
		}
	}

	/// <summary>
	/// Scales the ray direction by (z - origin.z) / direction.z. For example, origin (0, 0, -10),
	/// direction (0.1, 0, 1) and z = -2 give (0.8, 0, -2).
	/// </summary>
	public Vector3 RaycastToPlane(Ray ray, float z)
	{
		return new Vector3 (ray.origin.x + (z - ray.origin.z) / ray.direction.z * ray.direction.x, ray.origin.y + (z - ray.origin.z) / ray.direction.z * ray.direction.y, z);
	}
}
