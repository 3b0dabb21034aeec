/*
 * Runs the in-game interface of the chess board: a per-move countdown, confirmation dialogs
 * through message, setup panels for new games and piece placement, puzzle levels from CanJu.data,
 * two-step undo, hints and screenshot sharing. Most methods are button handlers that write static
 * state on Game and Position, then call Game.instance.SwitchGo to start play. The countdown runs
 * in Update only while Game.myColor equals Position.sdPlayer and is measured from the static
 * LastStepTime. Placement mode moves objects named 16 to 47 between the board, an off-board spot
 * at z 10 and the PieceBox, and their z coordinate tells which. SetMode switches Game.mode and the
 * visibility of the undo and hint buttons.
 */
using UnityEngine;
using System.Collections;
using System.Diagnostics;
using UnityEngine.UI; 
using System;
public class UI : MonoBehaviour
{
    public static UI instance;
    public GameObject Menu;
    public GameObject Place;
    public GameObject NewPanel;
    public GameObject PlacePanel;
    public Text MoveNum;
    public GameObject MoveNumText;
    TextMesh CanJuNumTextMesh;
    public GameObject CanJuNum;
    public Text MoveTime;
    public GameObject MoveTimeText;
    public GameObject StartGame;
    public GameObject bg;
    public GameObject win;
    public GameObject lost;
    public GameObject draw;
    public GameObject MovedPiece;
    public GameObject point;
    public GameObject shareObject;
    public GameObject softwareLogo;
    public GameObject redObject;
    public GameObject blackObject;
    public GameObject UndoButtonObject;
    public GameObject PromptButtonObject;
    public Message message;
    /// <summary>
    /// Seconds allowed per move; the countdown shows this minus the time elapsed since
    /// LastStepTime.
    /// </summary>
    public static int stepTime = 180;
    public static DateTime LastStepTime;
    bool isFirst = true;
    int frame;
    /// <summary>
    /// Static flag that blocks a new undo sequence while one started by WaitForUndo is still
    /// running.
    /// </summary>
    static bool UndoLock;
    void Start()
    {
        instance = this;
        softwareLogo.SetActive(false);
        CanJuNumTextMesh = CanJuNum.GetComponent<TextMesh>();
    }
    void Update()
    {
        // Checked on every 15th Update; frame is tested before it is incremented, so the very
        // first Update checks too.
        if (Game.myColor == Position.sdPlayer && frame % 15 == 0) {
            TimeSpan span = DateTime.Now - LastStepTime;
            // Remaining seconds: with 181 or 182 elapsed, t is -1 or -2 and the lost panel shows;
            // from 183 elapsed, t is -3 or less and the panels are hidden again.
            int t = stepTime - (int)span.TotalSeconds;
            if (t >= 0)
            {
                SetTime(t);
            }
            else if (t > -3)
            {
                LostButton(true);
            }
            else
            {
                HideWinOrLost();
            }
        }
        frame++;
    }
    void onClickQuitButton()
    {
        Game.isGameOver = true;
        ConsoleIO.allowQuit = true;
        Application.Quit();
    }
    public void ShowDraw(bool value)
    {
        draw.SetActive(value);
        bg.SetActive(value);
    }
    public void ShowDisagreeDraw()
    {
        message.onClickButton = null;
        message.ShowMessage("对方不同意和棋", "确定");
    }
    public void ShowDisagreeUndo()
    {
        message.onClickButton = null;
        message.ShowMessage("对方不同意悔棋", "确定");
    }
    void onClickDrawButton()
    {
    }
    void onClickDisagreeDrawButton()
    {
        ShowDraw(false);
    }
    void onClickUndoButton()
    {
    }
    void onClickDisagreeUndoButton()
    {
    }
    public void OnGameQuit()
    {
        // Quitting counts as resigning; onClickQuitButton is passed as the confirm action and null
        // as the other.
        message.ShowMessage("退出游戏将直接认输", "是", new Vector2(0, 0), 60, 2, onClickQuitButton, null);
    }
    public void LostButton(bool value)
    {
        // Showing is refused once the game is over, but hiding (value false) always goes through.
        if (!Game.isGameOver || !value)
        {
            lost.SetActive(value);
            bg.SetActive(value);
        }
    }
    public void OnDraw() {
        message.ShowMessage("是否同意和棋？", "是", new Vector2(0, 0), 60, 2, onClickDrawButton, onClickDisagreeDrawButton);
    }
    public void OnUndo()
    {
        message.ShowMessage("是否同意悔棋？", "是", new Vector2(0, 0), 60, 2, onClickUndoButton, onClickDisagreeUndoButton);
    }
    public void DrawButton()
    {
    }
    public void UndoButton()
    {
    }
    public void HideWinOrLost()
    {
        bg.SetActive(false);
        win.SetActive(false);
        lost.SetActive(false);
        draw.SetActive(false);
    }
    public void SetTime(int t) {
        if (!Game.isGameOver)
        {
            // Shows t as minutes:seconds with two digits each, so 125 becomes 02:05; skipped after
            // game over.
            MoveTime.text = "步时：" + (t / 60).ToString("00") + ":" + (t % 60).ToString("00");
        }
    }
    public void StartGameButton()
    {
        ShowStartGame(false);
        if (isFirst)
        {
            isFirst = false;
        }
    }
    public void CancelLoading() {
        ShowStartGame(true);
    }
    public void ShowStartGame(bool isShow) {
        StartGame.SetActive(isShow);
    }
    public void ShowSetting()
    {
        //玩家方
        GameObject go = GameObject.Find("FirstText");
        // Only FirstText is null-checked; RedText and BlackText are expected to exist.
        if (go != null){
            Text text = go.GetComponent<Text>();
            if (Position.sdPlayer == 0)
            {
                text.text = "红方";
            }
            else
            {
                text.text = "黑方";
            }
        }
        Text text2 = GameObject.Find("RedText").GetComponent<Text>();
        if (Game.isRedComputer)
        {
            text2.text = "电脑";
        }
        else
        {
            text2.text = "棋手";
        }
        text2 = GameObject.Find("BlackText").GetComponent<Text>();
        if (Game.isBlackComputer)
        {
            text2.text = "电脑";
        }
        else
        {
            text2.text = "棋手";
        }
    }
    public void CanJuButton()
    {
        // Resumes at the saved puzzle index, and % keeps it below CanJu.data.Length. C# % keeps
        // the sign, so a negative saved value stays negative and the check below skips loading.
        Game.CanJuIndex = PlayerPrefs.GetInt("CanJuIndex", 0);
        Game.CanJuIndex = Game.CanJuIndex % CanJu.data.Length;
        if (Game.CanJuIndex >= 0)
        {
            CanJuNum.SetActive(true);
            CanJuNumTextMesh.text = "第" + (Game.CanJuIndex + 1) + "关";
            Position.New(CanJu.data[Game.CanJuIndex].ToCharArray());
            // Mode 2 hides undo and hint for puzzles, and the player is then given color 0.
            SetMode(2);
            Game.myColor = 0;
            Game.isGameOver = false;
            NewPanel.SetActive(false);
            Game.instance.SwitchGo();
        }
    }
    public void Next()
    {
        // Advances to the next puzzle, wrapping from the last to the first, and saves the index so
        // CanJuButton resumes here.
        Game.CanJuIndex = (Game.CanJuIndex + 1) % CanJu.data.Length;
        PlayerPrefs.SetInt("CanJuIndex", Game.CanJuIndex);
        if (Game.CanJuIndex >= 0)
        {
            CanJuNum.SetActive(true);
            CanJuNumTextMesh.text = "第" + (Game.CanJuIndex + 1) + "关";
            Position.New(CanJu.data[Game.CanJuIndex].ToCharArray());
            SetMode(2);
            Game.myColor = 0;
            Game.isGameOver = false;
            NewPanel.SetActive(false);
            Game.instance.SwitchGo();
        }
    }
    public void Share()
    {
        shareObject.SetActive(true);
        softwareLogo.SetActive(true);
        if (Position.sdPlayer == 0)
        {
            redObject.SetActive(true);
            blackObject.SetActive(false);
        }
        else
        {
            redObject.SetActive(false);
            blackObject.SetActive(true);
        }
        // The overlays are shown first so they appear in the capture.
        StartCoroutine(WaitForShare());
    }
    void CaptureCamera(string filename, Rect rect)
    {
        // Renders Camera.main once into an off-screen texture of the rect's size and reads it back
        // through RenderTexture.active. Both are restored to null before the PNG is written, since
        // a set targetTexture keeps the camera drawing off-screen.
        RenderTexture rt = new RenderTexture((int)rect.width, (int)rect.height, 0);
        Camera.main.targetTexture = rt;//(渲染图像)
        Camera.main.Render();
        RenderTexture.active = rt;//激活这个rt并从中中读取像素。
        Texture2D screenShot = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
        screenShot.ReadPixels(rect, 0, 0);//(读取像素)
        screenShot.Apply();

        Camera.main.targetTexture = null;
        RenderTexture.active = null; 
        Destroy(rt);

        byte[] bytes = screenShot.EncodeToPNG();
        Destroy(screenShot);
        System.IO.File.WriteAllBytes(filename, bytes);
        UnityEngine.Debug.Log(string.Format("截屏了一张照片: {0}", filename));
    }
    public IEnumerator WaitForShare(){
        // The half-second wait lets the overlays from Share be drawn before the capture;
        // afterwards the screenshot folder is opened and the overlays are hidden.
        yield return new WaitForSeconds(.5f);
        CaptureCamera(Application.streamingAssetsPath + "/Screenshot/Screenshot.png", new Rect(0, 0, Screen.width, Screen.height));
        Process.Start(Application.streamingAssetsPath + "/Screenshot");
        shareObject.SetActive(false);
        softwareLogo.SetActive(false);
        redObject.SetActive(false);
        blackObject.SetActive(false);
    }
    public void NewButton()
    {
        // Pauses play while the setup panel is open; NewPanelCancelButton clears the flag again.
        Game.isGameOver = true;
        NewPanel.SetActive(true);
        ShowSetting();
    }
    public void PlacePanelFirst()
    {
        // Toggles the side between 0 and 1, and 0 is labelled as red.
        Position.sdPlayer = 1 - Position.sdPlayer;
        Text text = GameObject.Find("FirstText").GetComponent<Text>();
        if (Position.sdPlayer == 0)
        {
            text.text = "红方";
        }
        else
        {
            text.text = "黑方";
        }
    }
    public void NewPanelRed()
    {
        Game.isRedComputer = !Game.isRedComputer;
        Text text = GameObject.Find("RedText").GetComponent<Text>();
        if (Game.isRedComputer)
        {
            text.text = "电脑";
        }
        else
        {
            text.text = "棋手";
        }
    }
    public void NewPanelBlack()
    {
        Game.isBlackComputer = !Game.isBlackComputer;
        Text text = GameObject.Find("BlackText").GetComponent<Text>();
        if (Game.isBlackComputer)
        {
            text.text = "电脑";
        }
        else
        {
            text.text = "棋手";
        }
    }
    /// <summary>
    /// Derives Game.myColor from the two computer toggles: 3 if both sides are computer, 2 if
    /// neither, 1 if only red is (mirroring the board if it is not already), 0 if only black is.
    /// Then it resets to the start position in mode 0 and starts play.
    /// </summary>
    public void NewPanelOkButton()
    {
        //自动选色
        if (Game.isRedComputer && Game.isBlackComputer)
        {
            Game.myColor = 3;
        }
        else if (!Game.isRedComputer && !Game.isBlackComputer)
        {
            Game.myColor = 2;
        }
        else if (Game.isRedComputer)
        {
            Game.myColor = 1;
            if(!Game.isMirror)
            Mirror();
        }
        else
        {
            Game.myColor = 0;
        }
        SetMode(0);
        CanJuNum.SetActive(false);
        Game.isGameOver = false;
        Position.New(Position.cszStartFen);
        NewPanel.SetActive(false);
        Game.instance.SwitchGo();
    }
    /// <summary>
    /// Chooses Game.myColor the same way as NewPanelOkButton but keeps the placed position and
    /// leaves placement mode through Back before play starts.
    /// </summary>
    public void PlacePanelOkButton()
    {
        //自动选色
        if (Game.isRedComputer && Game.isBlackComputer)
        {
            Game.myColor = 3;
        }
        else if (!Game.isRedComputer && !Game.isBlackComputer)
        {
            Game.myColor = 2;
        }
        else if (Game.isRedComputer)
        {
            Game.myColor = 1;
            if (!Game.isMirror)
                Mirror();
        }
        else
        {
            Game.myColor = 0;
        }
        Game.isGameOver = false;
        Back();
        PlacePanel.SetActive(false);
        Game.instance.SwitchGo();
    }
    public void NewPanelCancelButton()
    {
        Game.isGameOver = false;
        NewPanel.SetActive(false);
    }
    public void PlacePanelCancelButton()
    {
        Game.isGameOver = false;
        PlacePanel.SetActive(false);
    }
    public void Undo()
    {
        // Undo runs only during a game, with no undo sequence running and no move in progress;
        // while the computer is thinking it is allowed only in network games.
        if (!Game.isGameOver && !UndoLock)
        {
            if (!Game.computerThinking || Game.isNetWorkGame)
            {
                if (!Game.isMove)
                {
                    StartCoroutine(WaitForUndo(0));
                }
            }
        }
    }
    /// <summary>
    /// Calls itself once: at i 0 it sets the lock and undoes, then after 0.5 s, at i 1, it undoes
    /// again and releases the lock, so each request calls Game.instance.Undo twice.
    /// </summary>
    public IEnumerator WaitForUndo(int i)
    {
        if (i == 0)
        {
            UndoLock = true;
        }
        Game.instance.Undo();
        Game.instance.ShowStep();
        yield return new WaitForSeconds(.5f);
        if (i < 1)
        {
            StartCoroutine(WaitForUndo(i + 1));
        }else
        {
            UndoLock = false;
        }
    }
    public void Prompt()
    {
        // Blocked while the computer is already thinking or a move is in progress.
        if (!Game.computerThinking && !Game.isMove)
        {
            Game.TurnToComputer();
        }
    }
    public static void Mirror()
    {
        Game.isMirror = !Game.isMirror;
        Position.AddPiece();
        
    }
    public void MirrorButton()
    {
        Mirror();
    }
    public void PlaceMirrorButton()
    {
        Mirror();
        // After mirroring, any pieces off the board or in the box are laid out in the box again.
        ShowPieceBox();
    }
    public void PlaceButton()
    {
        // Placement starts from a cleared position with pieces laid out in the box, in mode 1,
        // with a zeroed move count.
        Clean();
        Game.isGameOver = false;
        SetMode(1);
        UndoButtonObject.SetActive(true);
        PromptButtonObject.SetActive(true);
        CanJuNum.SetActive(false);
        Place.SetActive(true);
        Menu.SetActive(false);
        MoveNum.GetComponent<Text>().text = "步数：0";
    }
    public static void ShowPieceBox()
    {
        // The box sits at z -1, so pieces laid out in it share that z, which Back detects with z <
        // -0.5.
        Vector3 pos = new Vector3(-5.3f, 4.5f, -1);
        GameObject.Find("PieceBox").transform.position = pos;
        Vector3 boxPosition = pos;
        for (int i = 16; i < 48; i++)
        {
            Transform tran = GameObject.Find(string.Empty + i).transform;
            pos = tran.position;
            // Only objects off the board (z above 9) or already in the box (z below -0.5) are laid
            // out; the rest stay where they are.
            if (!(pos.z > 9) && !(tran.position.z < -0.5)) continue;
            // Integer division splits the layout: 16 to 31 get x offset 0.5 and 32 to 47 get -0.5.
            // y is ((i - 16) % 16 - 1) / 2 - 2.5, capped at 2.5, so 16, 17 and 18 get -2.5, 19
            // gets -1.5 and 31 is capped at 2.5.
            tran.position = boxPosition + new Vector3(0.5f - (i - 16) / 16, Mathf.Min((((i - 16) % 16 - 1) / 2 - 2.5f), 2.5f), 0);
        }
    }
    public void Init()
    {
        Position.New(Position.cszStartFen);
        ShowPieceBox();
    }
    public void Clean()
    {
        Position.Clean();
        ShowPieceBox();
    }
    public void Finish()
    {
        // A position where the two generals face each other is refused with a message; otherwise
        // play is paused and the side setup panel opens.
        if (Position.isFaceToFace())
        {
            message.ShowMessage("将帅不能对面，请重新摆棋！", "确定");
        }else
        {
            Game.isGameOver = true;
            PlacePanel.SetActive(true);
            ShowSetting();
        }
    }
    public void Back()
    {
        // Pieces still in the box go to z 10, off the board, and the box itself is parked at 1000,
        // 1000.
        for (int i = 16; i < 48; i++)
        {
            Transform tran = GameObject.Find(string.Empty + i).transform;
            if (tran.position.z < -0.5)
                tran.position = new Vector3(0, 0, 10);
        }
        GameObject.Find("PieceBox").transform.position = new Vector3(1000, 1000, 10);
        
        SetMode(0);
        Place.SetActive(false);
        Menu.SetActive(true);
    }
    void SetMode(int mode)
    {
        Game.mode = mode;
        // Only mode 2, used for puzzles, hides the undo and hint buttons; modes 0 and 1 show them.
        if (mode == 2)
        {
            UndoButtonObject.SetActive(false);
            PromptButtonObject.SetActive(false);
        }
        else
        {
            UndoButtonObject.SetActive(true);
            PromptButtonObject.SetActive(true);
        }
    }
}
