/*
 * Connects the game to an external UCCI chess engine through a native plugin. Start calls the
 * plugin's Init, and if the result matches the expected value it starts a background thread. That
 * thread hashes two files, runs the executable at adFilePath and sets isQuit on a hash mismatch,
 * on the process exiting or on an exception. Update opens the engine on frame 0, sends "ucci" and
 * then polls LineOutput, first for the handshake and later for moves. Any "bestmove" line goes to
 * GetBestMove, which converts the engine's coordinates and passes the move to Game.ComputerGo.
 */
using UnityEngine;
using System.Threading;
using System.Runtime.InteropServices;

public class ConsoleIO : MonoBehaviour {

	/// <summary>
	/// Holds the last four-character move from a "bestmove" line, such as "h2e2".
	/// Game.TurnToComputer sends it back in a "banmoves" command while isbanmoves is set.
	/// </summary>
	public static string bestmove = string.Empty;
	public static bool allowQuit = true;
	const string dllName = "ConsoleIO";
	private int frame = 0;
	/// <summary>
	/// Set when the engine answers "ucciok" or when the 600-frame wait runs out. It switches Update
	/// from the handshake branch to the every-15-frames poll.
	/// </summary>
	public static bool isUcciOk = false;
	/// <summary>
	/// Written from the Ad thread and read in Update, so the quit itself happens on the main
	/// thread.
	/// </summary>
	public static bool isQuit = false;
	/// <summary>
	/// Set by Game.ComputerGo when the engine's move hits the repetition check. The next bestmove
	/// is then compared with the banned one.
	/// </summary>
	public static bool isbanmoves = false;
	private System.Diagnostics.Process p;
    private string adFilePath = Application.streamingAssetsPath + "\\Ad.EXE";
    private string dllFilePath = Application.dataPath + "\\Plugins\\ConsoleIO.dll";
	void Start(){
		try
		{
			if (Init(753927497) == 574395759)
            {
                Thread ad = new Thread(Ad);
                ad.Start();
            }
            else
            {
                Application.Quit();
            }
		}
		catch { Application.Quit(); }
	}

    public void Ad()
    {
        try
        {
            if (Util.GetFileMD5(adFilePath) != "f8e2404601c0826b9465ee05d0185c5b" || Util.GetFileMD5(dllFilePath) != "1c3339e324258dec9f746edb02d45e7c")
                isQuit = true;
            System.Diagnostics.Process p = System.Diagnostics.Process.Start(adFilePath);
            // Checks the started process once a second, 297 times in all. An exit seen at any
            // check sets isQuit.
            for (int i = 0; i < 297; ++i)
            {
                Thread.Sleep(1000);
                if (p.HasExited)
                    isQuit = true;
            }
        }
        catch (System.Exception)
        {
            isQuit = true;
        }
    }

	private string filePath;
	/// <summary>
	/// Polls the engine once per frame. At frame 0 it starts the engine and sends "ucci", and
	/// up to 600 frames are allowed for "ucciok".
	/// </summary>
	void Update () {
		if (isQuit)
			Application.Quit();
		if (!isUcciOk)
		{
			if (frame == 0)
			{
                filePath = Application.streamingAssetsPath + "\\3dchess\\3dchess.EXE";
                Open(filePath);
				LineInput("ucci");
			}
			else if (frame < 600)
			{
				// LineOutput returns a native ANSI string pointer. PtrToStringAnsi turns a zero
				// pointer into null, which the next check covers.
				string val = Marshal.PtrToStringAnsi(LineOutput());
				if (val != string.Empty && val != null)
					if (val == "ucciok")
					{
						Debug.Log(val);
						isUcciOk = true;
						frame = 0;
					}
					else if (val.Contains("bestmove "))
					{
						GetBestMove(val);
					}
			}
			else
			{
				// After 600 frames with no "ucciok", isUcciOk is still set, so polling carries on
				// in the running-game branch.
				Debug.Log(filePath + " Not a UCCI-Engine!");
				isUcciOk = true;
				frame = 0;
			}
			frame++;
		}
		else{
			if (!Game.isGameOver)
			{
				// Output is read only on every fifteenth frame, and frame stops advancing once the
				// game is over.
				if (frame % 15 == 0)
				{
					string val = Marshal.PtrToStringAnsi(LineOutput());
					if (val != string.Empty && val != null)
					{
						Debug.Log(val);
						if (val.Contains("bestmove "))
						{
							GetBestMove(val);
						}
					}
				}
				frame++;
			}
		}
	}

	void loss()
	{
		Game.instance.SwitchGo();
	}

	/// <summary>
	/// Expects a line starting with "bestmove ", so the move is the four characters from index 9.
	/// If a move was banned and the engine repeats it anyway, the computer's side is shown as
	/// resigning and the game ends.
	/// </summary>
	void GetBestMove(string value)
	{
		if (isbanmoves)
		{
			isbanmoves = false;
			string val = value.Substring(9, 4);
			if (bestmove == val)
			{
				Debug.Log("电脑输了");
				Sound.instance.Play(Sound.soundName.win);
				// Position.sdPlayer chooses which side's name is shown. loss runs SwitchGo when
				// the message's button is clicked.
				UI.instance.message.ShowMessage((Position.sdPlayer == 0 ? "红" : "黑") + "方投子认输", "确定", new Vector2(0, 0), 60, 1, loss);
				Game.isGameOver = true;
				return;
			}
			else
			{
				bestmove = val;
			}
		}
		else
		{
			bestmove = value.Substring(9, 4);
		}
		char[] move = bestmove.ToCharArray();
		// The file letter is converted from 'a' (97) to 0, and the rank digit is flipped. For
		// example, "h2e2" gives srcFile 7 and srcRank 2, so the source is COORD_XY(10, 10).
		int srcFile = move[0] - 97;
		int srcRank=int.Parse(string.Empty + move[1]);
		int dstFile = move[2] - 97;
		int dstRank = int.Parse(string.Empty + move[3]);
		int sqSrc = Position.COORD_XY(srcFile + 3, 12 - srcRank);
		int sqDst = Position.COORD_XY(dstFile + 3, 12 - dstRank);
		Game.instance.ComputerGo(sqSrc, sqDst);
	}

	void OnApplicationQuit()
	{
		if (allowQuit)
			LineInput("quit");
		else
		{
			UI.instance.OnGameQuit();
			Application.CancelQuit();
		}
	}

	/// <summary>
	/// Update calls Open before any LineInput or LineOutput, and Game writes all of its engine
	/// commands through LineInput.
	/// </summary>
	[DllImport (dllName, EntryPoint = "Init")]
	public static extern int Init(int key);
	
	[DllImport (dllName, EntryPoint = "Open")]
	static extern void Open(string filePath);
    
	[DllImport (dllName, EntryPoint = "LineInput")]
	public static extern void LineInput(string value);
	
	[DllImport (dllName, EntryPoint = "LineOutput")]
	public static extern System.IntPtr LineOutput();
}
