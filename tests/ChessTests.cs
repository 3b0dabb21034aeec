/*
 * These tests play whole scenes: each one starts from a Chess call naming a login button handler,
 * clicks at world points, runs frames, then checks the static state of Position, Game, UI, Sound
 * and PlayerPrefs. A point follows Position.AddPiece's drawing, x = file - 7 and y = 12 - rank, so
 * (-4, 0) is file 3 on red's back rank, where piece 23 (16 + 7, a red rook) starts.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ChessTests : Host {
	const string StartFen = "rnbakabnr/9/1c5c1/p1p1p1p1p/9/9/P1P1P1P1P/1C5C1/9/RNBAKABNR w";
	static readonly Vector3 OffBoard = new Vector3(0, 0, 10);

	static string TextOf (string name) {
		return GameObject.Find(name).GetComponent<Text>().text;
	}

	void RunUntilMoves (int moves) {
		RunUntil(() => Position.nMoveNum == moves + 1 && !Game.isMove && !Game.computerThinking);
	}

	[Fact]
	public void PlayerMovesAndCapturesAndTheEngineAnswers () {
		Chess("OnSingePlayerGameButton", true);
		// Going from (-4, 0) to (-3, 1) is diagonal, which breaks the rook's rule, so the start
		// position stands.
		Click(-4, 0);
		Click(-3, 1);
		Assert.Equal(StartFen, Fen());
		Click(-4, 0);
		Assert.False(Game.isSelect);
		Assert.Equal(new Vector3(-4, 0, 0), At(23));
		// The point (3, 2) is file 10, rank 10, where red's second cannon, piece 26, stands. It
		// jumps the black cannon at (3, 7) and takes the knight at (3, 9), piece 38 (32 + 6),
		// which is drawn off the board at (0, 0, 10).
		Click(3, 2);
		Click(3, 9);
		Assert.Equal(OffBoard, At(38));
		// The wait ends when nMoveNum reaches 3, that is, two moves made and the engine's reply
		// finished.
		RunUntilMoves(2);
		Assert.Equal("步数：2", UI.instance.MoveNum.text);
		int dst = Position.DST(Position.GetLastMove());
		Assert.Equal(new Vector3(Position.FILE_X(dst) - 7, 12 - Position.RANK_Y(dst), 0), At(Position.ucpcSquares[dst]));
	}

	[Fact]
	public void TwoPlayersMoveBothColoursByClicks () {
		Chess("OnDoublePlayerGameButton");
		// The point (0, 3) is file 7, rank 9, red's centre pawn, which steps to rank 8; black's
		// centre pawn then goes from rank 6 to rank 7, as the expected FEN shows.
		Click(0, 3);
		Click(0, 4);
		Click(0, 6);
		Click(0, 5);
		Frame(60);
		Assert.Equal("rnbakabnr/9/1c5c1/p1p3p1p/4p4/4P4/P1P3P1P/1C5C1/9/RNBAKABNR w", Fen());
		Assert.False(Game.computerThinking);
	}

	[Fact]
	public void EndgameLevelIsWonAgainstTheEngineAndNextLoadsTheNextLevel () {
		PlayerPrefs.SetInt("CanJuIndex", 0);
		Chess("OnEndGameButton", true);
		UI ui = UI.instance;
		Assert.Equal("第1关", ui.CanJuNum.GetComponent<TextMesh>().text);
		Assert.Equal(CanJu.data[0], Fen());
		Assert.False(ui.UndoButtonObject.activeSelf || ui.PromptButtonObject.activeSelf);
		// The rook moves from (-4, 0) to (-4, 9), file 3 rank 3, and files 4 to 6 are empty up to
		// the black king on file 7, so the move gives check.
		Click(-4, 0);
		Click(-4, 9);
		Assert.Equal(1, Sound.instance.danger.plays);
		RunUntilMoves(2);
		Assert.Contains("info depth 8 ", log.ToString());
		Click(-4, 9);
		Click(-1, 9);
		Assert.True(Game.isGameOver);
		Assert.Equal(1, Sound.instance.juesha.plays);
		Assert.Equal("恭喜你赢了，是否进入下一关？", ui.message.GetText().text);
		ui.message.OnClick();
		Assert.Equal("第2关", ui.CanJuNum.GetComponent<TextMesh>().text);
		Assert.Equal(1, PlayerPrefs.GetInt("CanJuIndex", 0));
		Assert.Equal(CanJu.data[1], Fen());
	}

	[Fact]
	public void PlacedPiecesKeepToTheirSquaresAndPlayGoesOnFromThem () {
		Chess("OnPlaceGameButton", true);
		UI ui = UI.instance;
		ui.Init();
		Assert.Equal(StartFen, Fen());
		ui.Clean();
		Assert.Equal(-1, At(16).z);
		// The red king is dropped at (0, 5), file 7 rank 7, which is outside its palace, so it
		// stays off the board.
		Click(-4.8f, 2);
		Click(0, 5);
		Assert.Equal(0, Position.ucsqPieces[16]);
		Click(0, 0);
		Click(-5.8f, 2);
		// The two kings then stand at (0, 0) and (0, 9) on an open file 7, so isFaceToFace holds
		// and Finish refuses the setup.
		Click(0, 9);
		ui.Finish();
		Assert.Equal("将帅不能对面，请重新摆棋！", ui.message.GetText().text);
		Click(0, 9);
		Click(-5.3f, 4.5f);
		Assert.True(Game.isSelect);
		Click(1, 9);
		Click(-4.8f, 5);
		Click(-4, 1);
		Assert.Equal(23, Position.ucpcSquares[Sq("a1")]);
		Click(-4, 1);
		Click(-5.3f, 4.5f);
		Assert.Equal(0, Position.ucsqPieces[23]);
		Assert.Equal(-1, At(23).z);
		ui.Finish();
		Assert.True(ui.PlacePanel.activeSelf);
		ui.PlacePanelFirst();
		Assert.Equal("黑方", TextOf("FirstText"));
		ui.PlacePanelOkButton();
		Assert.Equal(OffBoard, At(23));
		RunUntilMoves(1);
		Assert.Equal(0, Game.mode);
		Assert.Equal(0, Position.sdPlayer);
	}

	[Fact]
	public void NewGameWithTheComputerAsRedMirrorsTheBoardAndTheEngineMovesFirst () {
		Chess("OnSingePlayerGameButton", true);
		UI ui = UI.instance;
		ui.NewButton();
		Assert.Equal("棋手", TextOf("RedText"));
		Assert.Equal("电脑", TextOf("BlackText"));
		ui.NewPanelRed();
		ui.NewPanelBlack();
		Assert.Equal("电脑", TextOf("RedText"));
		Assert.Equal("棋手", TextOf("BlackText"));
		ui.NewPanelOkButton();
		// With the computer as red the board is drawn mirrored, so the red king, at file 7 rank
		// 12, appears at y 9 rather than y 0.
		Assert.Equal(new Vector3(0, 9, 0), At(16));
		RunUntilMoves(1);
		Assert.Equal(1, Game.myColor);
	}

	[Fact]
	public void UndoTakesBackTwoPliesWithTheirCaptures () {
		Chess("OnDoublePlayerGameButton");
		// Red cannon 26 takes knight 38 as in the first test, then black rook 40 (32 + 8) at (4,
		// 9) takes the cannon. One Undo takes back both plies and returns both captured pieces.
		Click(3, 2);
		Click(3, 9);
		Click(4, 9);
		Click(3, 9);
		Assert.Equal(OffBoard, At(26));
		UI.instance.Undo();
		Frame(40);
		Assert.Equal(StartFen, Fen());
		Assert.Equal(new Vector3(3, 2, 0), At(26));
		Assert.Equal(new Vector3(3, 9, 0), At(38));
		Assert.Equal(new Vector3(4, 9, 0), At(40));
		Assert.Equal("步数：0", UI.instance.MoveNum.text);
		UI.instance.Undo();
		Frame(40);
		Assert.Equal(StartFen, Fen());
		Assert.Equal(new Vector3(3, 2, 0), At(26));
	}

	[Fact]
	public void HintPlaysTheEnginesMoveForTheSideToMove () {
		Chess("OnSingePlayerGameButton", true);
		UI.instance.Prompt();
		RunUntilMoves(2);
	}

	[Fact]
	public void MirroredBoardIsDrawnAndClickedAtMirroredSquares () {
		Chess("OnDoublePlayerGameButton");
		UI.instance.MirrorButton();
		Assert.Equal(new Vector3(0, 9, 0), At(16));
		// On the mirrored board red's centre pawn, piece 29 at file 7 rank 9, is drawn at y 6;
		// moving it to y 5 puts it on rank 8.
		Click(0, 6);
		Click(0, 5);
		Assert.Equal(29, Position.ucpcSquares[Sq("e4")]);
		Assert.Equal(new Vector3(0, 5, 0), At(29));
	}

	[Fact]
	public void LevelChoiceSetsTheDepthTheEngineSearches () {
		Chess("OnSingePlayerGameButton", true);
		Level level = GameObject.Find("Level").GetComponent<Level>();
		Spinner spinner = level.levels[0];
		spinner.OnClick();
		Assert.True(spinner.listView.activeSelf);
		// Item 8 is taken out and put back, with notifyDataSetChanged after each change, and must
		// show again as an active child named 8.
		spinner.itemNames.Remove(8, out string name);
		spinner.notifyDataSetChanged();
		spinner.itemNames[8] = name;
		spinner.notifyDataSetChanged();
		Assert.True(spinner.listView.transform.FindChild("8").gameObject.activeSelf);
		spinner.OnClickItem(spinner.listView.transform.FindChild("8").gameObject);
		Assert.Equal(12, Game.depth);
		Assert.Equal("特级大师", level.levels[1].choice.text);
		spinner.OnClickItem(spinner.listView.transform.FindChild("0").gameObject);
		Assert.Equal(1, Game.depth);
		log.GetStringBuilder().Clear();
		Click(3, 2);
		Click(0, 2);
		RunUntilMoves(2);
		Assert.Contains("info depth 1 ", log.ToString());
		Assert.DoesNotContain("info depth 2 ", log.ToString());
	}

	[Fact]
	public void HundredPliesWithoutCaptureDrawTheGame () {
		Chess("OnDoublePlayerGameButton");
		string[] cycle = { "a0a1", "a9a8", "a1a0", "a8a9" };
		// These 99 plies shuttle the rooks with no capture. The clicked black move from a8 to a9
		// is the 100th ply, which isDraw counts as a draw.
		for (int i = 0; i < 99; i++)
			Position.MakeMove(Mv(cycle[i % 4]));
		Position.AddPiece();
		Click(-4, 8);
		Click(-4, 9);
		Assert.Equal("由于双方100步未吃子，判为和棋", UI.instance.message.GetText().text);
		Assert.True(Game.isGameOver);
	}

	[Fact]
	public void PerpetualCheckIsBannedAndRepeatingItResigns () {
		Chess("OnSingePlayerGameButton");
		GameObject g = new GameObject("ConsoleIO");
		g.SetActive(false);
		ConsoleIO console = Scenes.Add<ConsoleIO>(g);
		Position.New("3k5/9/9/9/9/9/9/9/r8/4K4 b".ToCharArray());
		string[] cycle = { "a1a0", "e0e1", "a0a1", "e1e0" };
		// The twelve plies play black's checking move a1a0 three times. The engine's a1a0 is then
		// refused once as a banned move, and sent a second time it makes black resign.
		for (int i = 0; i < 12; i++)
			Position.MakeMove(Mv(cycle[i % 4]));
		string before = Fen();
		MethodInfo bestMove = typeof(ConsoleIO).GetMethod("GetBestMove", BindingFlags.Instance | BindingFlags.NonPublic);
		bestMove.Invoke(console, new object[] { "bestmove a1a0" });
		Assert.Equal(before, Fen());
		Assert.True(ConsoleIO.isbanmoves);
		bestMove.Invoke(console, new object[] { "bestmove a1a0" });
		Assert.Equal("黑方投子认输", UI.instance.message.GetText().text);
		Assert.Equal(1, Sound.instance.win.plays);
		Assert.True(Game.isGameOver);
	}

	[Fact]
	public void ShareWritesAScreenSizedPngAndLogsTheFolderOpening () {
		Chess("OnDoublePlayerGameButton");
		string png = Application.streamingAssetsPath + "/Screenshot/Screenshot.png";
		File.Delete(png);
		UI.instance.Share();
		Assert.True(UI.instance.shareObject.activeSelf);
		Frame(32);
		byte[] bytes = File.ReadAllBytes(png);
		// A PNG starts with an 8-byte signature and the IHDR chunk's length and type, so the
		// big-endian width sits at byte 16 and the height at byte 20. Here they hold the stub
		// screen's 1024 by 640.
		Assert.Equal(1024, BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(16)));
		Assert.Equal(640, BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(20)));
		Assert.Contains("Win32Exception", log.ToString());
	}

	[Fact]
	public void QuitAsksFirstThenTellsTheEngine () {
		Chess("OnSingePlayerGameButton", true);
		Message message = UI.instance.message;
		UI.instance.OnGameQuit();
		Assert.Equal("退出游戏将直接认输", message.GetText().text);
		Assert.True(message.transform.FindChild("ButtonList").FindChild("NegativeButton").gameObject.activeSelf);
		RunUntil(() => Engines() == 1);
		message.OnClick();
		Frame();
		Assert.True(Application.quitted);
		RunUntil(() => Engines() == 0);
	}

	[Fact]
	public void MessagesHideAfterTheirTimeOrWaitForTheirButton () {
		Chess("OnDoublePlayerGameButton");
		Message message = UI.instance.message;
		RectTransform r = message.GetRectTransform();
		Vector2 hidden = new Vector2(-10000, -10000);
		message.ShowMessage("a", 1f);
		Assert.Equal(Vector2.zero, r.anchoredPosition);
		// 62 frames of 1/60 s pass the 1 s timeout, because the engine stub advances time by
		// Time.deltaTime each frame.
		Frame(62);
		Assert.Equal(hidden, r.anchoredPosition);
		bool clicked = false;
		message.ShowMessage("b", "是", Vector2.zero, 1, 2, () => clicked = true);
		Frame(62);
		Assert.Equal(Vector2.zero, r.anchoredPosition);
		Assert.True(message.transform.FindChild("ButtonList").FindChild("NegativeButton").gameObject.activeSelf);
		message.OnClick();
		Assert.True(clicked);
		Assert.Equal(hidden, r.anchoredPosition);
	}
}
