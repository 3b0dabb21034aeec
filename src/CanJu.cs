/// <summary>
/// The endgame levels, red to move and winning: a face-to-face king mate, knight behind cannon,
/// two rooks, double cannon, and rook against two advisors.
/// </summary>
public class CanJu {
	public static string[] data = {
		"4ka3/4a4/4P4/9/9/9/9/9/9/R2K5 w",
		"4k4/9/9/9/5N3/9/p8/4C4/9/3K5 w",
		"9/4k4/R8/9/9/9/9/9/9/1R1K5 w",
		"3aka3/9/9/9/9/4C4/9/7C1/9/3K5 w",
		"3ak4/4a4/9/9/9/9/9/9/9/R2K5 w",
	};
}
