using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The board and the xiangqi rules. A square is file + (rank << 4), files 3..11 and ranks 3..12,
/// black's back rank at 3 and red's at 12. Pieces 16..31 are red and 32..47 black, numbered by kind:
/// king 0, advisors 1-2, bishops 3-4, knights 5-6, rooks 7-8, cannons 9-10, pawns 11-15 (plus 16 or 32).
/// </summary>
public static class Position {

	public static int[] ucpcSquares = new int[256];
	public static int[] ucsqPieces = new int[48];
	public static int sdPlayer = 0;
	public static char[] cszStartFen = "rnbakabnr/9/1c5c1/p1p1p1p1p/9/9/P1P1P1P1P/1C5C1/9/RNBAKABNR w".ToCharArray();

	struct Move {
		public int mv;
		public int pcCaptured;
		public bool isChecking;
		public string key;
	}
	static List<Move> moves = new List<Move>();
	static int mvUndone = 0;
	static int pcUndone = 0;
	const string pieceChars = "KAABBNNRRCCPPPPP";

	public static int nMoveNum { get { return moves.Count + 1; } }

	public static int COORD_XY(int x, int y) { return x + (y << 4); }
	public static int FILE_X(int sq) { return sq & 15; }
	public static int RANK_Y(int sq) { return sq >> 4; }
	public static int SRC(int mv) { return mv & 255; }
	public static int DST(int mv) { return mv >> 8; }

	static int Side(int pc) { return (pc >> 4) - 1; }
	static bool InBoard(int sq) { return FILE_X(sq) >= 3 && FILE_X(sq) <= 11 && RANK_Y(sq) >= 3 && RANK_Y(sq) <= 12; }
	static bool InPalace(int sq, int sd) { return FILE_X(sq) >= 6 && FILE_X(sq) <= 8 && RANK_Y(sq) >= (sd == 0 ? 10 : 3) && RANK_Y(sq) <= (sd == 0 ? 12 : 5); }
	static bool OwnHalf(int sq, int sd) { return InBoard(sq) && (RANK_Y(sq) >= 8) == (sd == 0); }

	public static void init () {
		New(cszStartFen);
	}

	public static void New (char[] fen) {
		Clear();
		int x = 3, y = 3, i = 0;
		for (; i < fen.Length && fen[i] != ' '; i++) {
			char c = fen[i];
			if (c == '/') {
				x = 3;
				y++;
			} else if (c >= '1' && c <= '9') {
				x += c - '0';
			} else {
				// Each piece takes the first free number of its kind.
				int side = char.IsUpper(c) ? 16 : 32;
				for (int kind = pieceChars.IndexOf(char.ToUpper(c)); kind >= 0 && kind < 16 && pieceChars[kind] == char.ToUpper(c); kind++)
					if (ucsqPieces[side + kind] == 0) {
						AddPiece(COORD_XY(x, y), side + kind, false);
						break;
					}
				x++;
			}
		}
		sdPlayer = i + 1 < fen.Length && fen[i + 1] == 'b' ? 1 : 0;
		AddPiece();
	}

	public static char[] ToFen () {
		string fen = string.Empty;
		for (int y = 3; y <= 12; y++) {
			int empty = 0;
			for (int x = 3; x <= 11; x++) {
				int pc = ucpcSquares[COORD_XY(x, y)];
				if (pc == 0) {
					empty++;
					continue;
				}
				if (empty > 0)
					fen += empty;
				empty = 0;
				fen += pc < 32 ? pieceChars[pc & 15] : char.ToLower(pieceChars[pc & 15]);
			}
			if (empty > 0)
				fen += empty;
			fen += y < 12 ? "/" : (sdPlayer == 0 ? " w" : " b");
		}
		return fen.ToCharArray();
	}

	static void Clear () {
		System.Array.Clear(ucpcSquares, 0, 256);
		System.Array.Clear(ucsqPieces, 0, 48);
		moves.Clear();
	}

	public static void Clean () {
		Clear();
		AddPiece();
	}

	/// <summary>
	/// Puts pc on sq, or takes it off when bDel. Only the board changes.
	/// </summary>
	public static void AddPiece (int sq, int pc, bool bDel) {
		ucpcSquares[sq] = bDel ? 0 : pc;
		ucsqPieces[pc] = bDel ? 0 : sq;
	}

	/// <summary>
	/// Moves every piece GameObject to its square, or off the board to (0, 0, 10).
	/// </summary>
	public static void AddPiece () {
		for (int pc = 16; pc < 48; pc++) {
			int sq = ucsqPieces[pc];
			GameObject.Find(string.Empty + pc).transform.position = sq == 0 ? new Vector3(0, 0, 10) :
				new Vector3(Game.xMirror(FILE_X(sq) - 7), Game.yMirror(12 - RANK_Y(sq)), 0);
		}
	}

	/// <summary>
	/// Whether the piece on src may go to dst by its own rule, whoever is to move.
	/// </summary>
	static bool Rule (int src, int dst) {
		int pc = ucpcSquares[src], sd = Side(pc);
		int dx = FILE_X(dst) - FILE_X(src), dy = RANK_Y(dst) - RANK_Y(src);
		int ax = System.Math.Abs(dx), ay = System.Math.Abs(dy);
		if (!InBoard(dst) || src == dst)
			return false;
		switch (pc & 15) {
		case 0:
			return InPalace(dst, sd) && ax + ay == 1;
		case 1: case 2:
			return InPalace(dst, sd) && ax == 1 && ay == 1;
		case 3: case 4:
			return ax == 2 && ay == 2 && OwnHalf(dst, sd) && ucpcSquares[(src + dst) / 2] == 0;
		case 5: case 6:
			return ax + ay == 3 && ax > 0 && ay > 0 && ucpcSquares[ax == 2 ? src + dx / 2 : src + dy / 2 * 16] == 0;
		case 7: case 8: case 9: case 10:
			if (dx != 0 && dy != 0)
				return false;
			int step = dx != 0 ? System.Math.Sign(dx) : System.Math.Sign(dy) * 16, between = 0;
			for (int sq = src + step; sq != dst; sq += step)
				if (ucpcSquares[sq] != 0)
					between++;
			return (pc & 15) < 9 || ucpcSquares[dst] == 0 ? between == 0 : between == 1;
		default:
			return (dx == 0 && dy == (sd == 0 ? -1 : 1)) || (dy == 0 && ax == 1 && !OwnHalf(src, sd));
		}
	}

	public static bool LegalMove (int mv) {
		int src = SRC(mv), dst = DST(mv);
		int pc = ucpcSquares[src], pcDst = ucpcSquares[dst];
		return pc != 0 && Side(pc) == sdPlayer && (pcDst == 0 || Side(pcDst) != sdPlayer) && Rule(src, dst);
	}

	/// <summary>
	/// Whether side sd's king is attacked, or faces the other king on an open file.
	/// </summary>
	static bool Checked (int sd) {
		int king = ucsqPieces[16 + 16 * sd];
		if (king == 0)
			return false;
		for (int pc = 32 - 16 * sd; pc < 48 - 16 * sd; pc++)
			if (ucsqPieces[pc] != 0 && Rule(ucsqPieces[pc], king))
				return true;
		return isFaceToFace();
	}

	public static bool isFaceToFace () {
		int red = ucsqPieces[16], black = ucsqPieces[32];
		if (red == 0 || black == 0 || FILE_X(red) != FILE_X(black))
			return false;
		for (int sq = black + 16; sq < red; sq += 16)
			if (ucpcSquares[sq] != 0)
				return false;
		return true;
	}

	public static bool isJiangJun () {
		return Checked(sdPlayer);
	}

	/// <summary>
	/// Makes and records the move; a move that leaves the mover in check is taken back.
	/// </summary>
	public static bool MakeMove (int mv) {
		int src = SRC(mv), dst = DST(mv);
		int pc = ucpcSquares[src], pcCaptured = ucpcSquares[dst];
		string key = new string(ToFen());
		if (pcCaptured != 0)
			AddPiece(dst, pcCaptured, true);
		AddPiece(src, pc, true);
		AddPiece(dst, pc, false);
		if (Checked(sdPlayer)) {
			AddPiece(dst, pc, true);
			AddPiece(src, pc, false);
			if (pcCaptured != 0)
				AddPiece(dst, pcCaptured, false);
			return false;
		}
		sdPlayer = 1 - sdPlayer;
		moves.Add(new Move { mv = mv, pcCaptured = pcCaptured, isChecking = Checked(sdPlayer), key = key });
		return true;
	}

	public static void UndoMakeMove () {
		mvUndone = 0;
		pcUndone = 0;
		if (moves.Count == 0)
			return;
		Move m = moves[moves.Count - 1];
		moves.RemoveAt(moves.Count - 1);
		int src = SRC(m.mv), dst = DST(m.mv), pc = ucpcSquares[dst];
		AddPiece(dst, pc, true);
		AddPiece(src, pc, false);
		if (m.pcCaptured != 0)
			AddPiece(dst, m.pcCaptured, false);
		sdPlayer = 1 - sdPlayer;
		mvUndone = m.mv;
		pcUndone = m.pcCaptured;
	}

	public static int GetMv () {
		return mvUndone;
	}

	public static int GetPcCaptured () {
		return pcUndone;
	}

	public static int GetLastMove () {
		return moves.Count == 0 ? 0 : moves[moves.Count - 1].mv;
	}

	/// <summary>
	/// The side to move has no legal move at all, which loses in xiangqi.
	/// </summary>
	public static bool IsMate () {
		for (int pc = 16 + 16 * sdPlayer; pc < 32 + 16 * sdPlayer; pc++)
			for (int dst = 0; ucsqPieces[pc] != 0 && dst < 256; dst++) {
				int mv = ucsqPieces[pc] + (dst << 8);
				if (LegalMove(mv) && MakeMove(mv)) {
					UndoMakeMove();
					return false;
				}
			}
		return true;
	}

	/// <summary>
	/// 100 plies in a row without a capture.
	/// </summary>
	public static bool isDraw () {
		int i = moves.Count;
		while (i > 0 && moves[i - 1].pcCaptured == 0)
			i--;
		return moves.Count - i >= 100;
	}

	/// <summary>
	/// 0 unless the present position has stood nRecur times before since the last capture; then 1,
	/// plus 2 when the side to move checked with each of its moves since, plus 4 when the other side did.
	/// </summary>
	public static int RepStatus (int nRecur) {
		string key = new string(ToFen());
		bool selfSide = false, perpCheck = true, oppPerpCheck = true;
		for (int i = moves.Count - 1; i >= 0 && moves[i].pcCaptured == 0; i--) {
			if (selfSide) {
				perpCheck = perpCheck && moves[i].isChecking;
				if (moves[i].key == key && --nRecur == 0)
					return 1 + (perpCheck ? 2 : 0) + (oppPerpCheck ? 4 : 0);
			} else {
				oppPerpCheck = oppPerpCheck && moves[i].isChecking;
			}
			selfSide = !selfSide;
		}
		return 0;
	}

	/// <summary>
	/// Where pc may be placed: a king in its palace, an advisor on the palace's diagonals, a bishop on
	/// its seven points, a pawn on its five files before the river or anywhere across it.
	/// </summary>
	public static bool LegalPosition (int pc, int sq) {
		int sd = Side(pc), x = FILE_X(sq) - 3, y = RANK_Y(sq) - (sd == 0 ? 8 : 3);
		if (!InBoard(sq))
			return false;
		switch (pc & 15) {
		case 0:
			return InPalace(sq, sd);
		case 1: case 2:
			return InPalace(sq, sd) && System.Math.Abs(x - 4) == System.Math.Abs(y - (sd == 0 ? 3 : 1));
		case 3: case 4:
			return OwnHalf(sq, sd) && x % 2 == 0 && y % 2 == 0 && (x + y) % 4 == 2;
		case 5: case 6: case 7: case 8: case 9: case 10:
			return true;
		default:
			return !OwnHalf(sq, sd) || (x % 2 == 0 && (sd == 0 ? y <= 1 : y >= 3));
		}
	}
}
