/*
 * Checks the position rules directly. The constructor loads the chess scene and runs one frame;
 * each test then sets positions from FEN text and asks Position about legality, check, mate,
 * repetition, draws and where pieces may stand. Squares are a file letter and a rank digit, with
 * rank 0 on white's side; Host's Sq maps "e0" to COORD_XY(7, 12).
 */
using UnityEngine;
using Xunit;

public class RuleTests : Host {

	public RuleTests () {
		Application.LoadLevel("chess");
		Frame();
	}

	static void Set (string fen) {
		Position.New(fen.ToCharArray());
	}

	[Fact]
	public void EachPieceMovesByItsOwnRule () {
		Set("4k4/9/1r7/p8/1P7/6B2/2P6/1C7/3NA4/R1BK5 w");
		// Each move string is also the assertion message, so a failure names the move.
		foreach (string move in new[] { "a0a6", "b2b7", "b2b4", "c3c4", "b5a5", "b5b6", "d0e0", "e1d2", "e1f0", "d1e3", "g4i2", "g4e2" })
			Assert.True(Position.LegalMove(Mv(move)), move);
		foreach (string move in new[] { "a0a7", "b2b6", "c3d3", "c3c2", "b5b4", "d0c0", "d0d1", "e1e2", "d1f2", "c0e2", "g4e6", "e9e8" })
			Assert.False(Position.LegalMove(Mv(move)), move);
	}

	[Fact]
	public void ChecksFacingKingsAndMate () {
		// The rook on d1 covers d0 and e1, and f0 would face the black king on f9, so MakeMove
		// refuses all three king steps even though LegalMove passes d0 and f0, and the FEN stays
		// unchanged.
		Set("5k3/9/9/9/9/9/9/9/3r5/4K4 w");
		string before = Fen();
		Assert.True(Position.LegalMove(Mv("e0d0")) && Position.LegalMove(Mv("e0f0")));
		Assert.False(Position.MakeMove(Mv("e0d0")));
		Assert.False(Position.MakeMove(Mv("e0f0")));
		Assert.Equal(before, Fen());
		Assert.False(Position.MakeMove(Mv("e0e1")));
		// The rook on a9 checks along the back rank, yet IsMate is false.
		Set("R3ka3/4a4/4P4/9/9/9/9/9/9/3K5 b");
		Assert.True(Position.isJiangJun());
		Assert.False(Position.IsMate());
		// The cannon on e2, screened by the one on e4, checks a king boxed in by its own advisors;
		// the white king on d0 does not face it.
		Set("3aka3/9/9/9/9/4C4/9/4C4/9/3K5 b");
		Assert.True(Position.IsMate());
		Assert.False(Position.isFaceToFace());
		Set("4k4/9/9/9/9/9/9/9/9/4K4 w");
		Assert.True(Position.isFaceToFace() && Position.isJiangJun());
	}

	[Fact]
	public void DrawCountAndRepetitionStartAfterTheLastCapture () {
		Set("3k5/9/9/9/9/9/9/9/r8/4K4 b");
		string[] cycle = { "a1a0", "e0e1", "a0a1", "e1e0" };
		for (int i = 0; i < 9; i++)
			Position.MakeMove(Mv(cycle[i % 4]));
		Assert.Equal(0, Position.RepStatus(3));
		Assert.Equal(1 + 4, Position.RepStatus(2));
		Position.UndoMakeMove();
		Assert.Equal(Mv("a1a0"), Position.GetMv());
		// After the undo 8 moves stand, and 91 more make 99 without a capture, still no draw; the
		// hundredth makes one.
		for (int i = 8; i < 99; i++)
			Position.MakeMove(Mv(cycle[i % 4]));
		Assert.False(Position.isDraw());
		Position.MakeMove(Mv(cycle[3]));
		Assert.True(Position.isDraw());
		Set("3k5/9/9/9/9/9/9/9/r8/4K4 b");
		// Setting a new position leaves no last move, so GetLastMove gives 0.
		Assert.Equal(0, Position.GetLastMove());
	}

	[Fact]
	public void FenGoesBothWaysAndPlacingKeepsEachPieceToItsSquares () {
		string fen = "4k4/9/1r7/p8/1P7/6B2/2P6/1C7/3NA4/R1BK5 w";
		Set(fen);
		Assert.Equal(fen, new string(Position.ToFen()));
		Assert.Equal(new Vector3(-1, 0, 0), GameObject.Find("16").transform.position);
		Assert.Equal(new Vector3(0, 0, 10), GameObject.Find("18").transform.position);
		// The piece and square text is the assertion message for each case.
		foreach ((int piece, string square) in new[] { (16, "e0"), (17, "e1"), (17, "f2"), (19, "e2"), (19, "c4"), (27, "a3"), (27, "b5"), (32, "e9"), (43, "a6"), (43, "b3"), (21, "a0") })
			Assert.True(Position.LegalPosition(piece, Sq(square)), piece + square);
		foreach ((int piece, string square) in new[] { (16, "c0"), (17, "e0"), (19, "e4"), (19, "c5"), (27, "b3"), (27, "a2"), (32, "e0"), (43, "b6") })
			Assert.False(Position.LegalPosition(piece, Sq(square)), piece + square);
		// File index 2 lies one left of file a, which Sq maps to 3.
		Assert.False(Position.LegalPosition(21, Position.COORD_XY(2, 10)));
	}
}
