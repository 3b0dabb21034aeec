/*
 * Drives the start screen: a three-slide advert carousel and the game-mode buttons. The carousel
 * advances every 200 frames and follows swipes on the PageView. The mode buttons stay disabled
 * until the update check ends and ConsoleIO reports the engine ready. init fills the sprite and
 * link tables by slide index, keeps one object alive across scene loads and attaches ConsoleIO to
 * it. Each mode button sets a static flag on SingePlayerGame before loading the "enter" scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class Login : MonoBehaviour {
    public Button SingePlayerGameButton;
    public Button EndGameButton;
    public Button DoublePlayerGameButton;
    public Button PlaceGameButton;
    public GameObject DontDestroyOnLoadObject;
    public PageView pageView;
    public Image image;
    public Sprite[] ads;
    public Text info;
    int frame = 0;
    int num = 0;
    Dictionary<int, Sprite> ad = new Dictionary<int, Sprite>();
    Dictionary<int, string> adUrl = new Dictionary<int, string>();
    void Start()
    {

        Screen.SetResolution(1024, 640, false);
        seo("");
        seo("");
        init();
    }
    public void init()
    {
        // Slide 0 reuses whatever sprite the image starts with; slides 1 and 2 take the first two
        // entries of ads, so ads needs at least two sprites.
        ad[0] = image.sprite;
        ad[1] = ads[0];
        ad[2] = ads[1];
        adUrl[0] = "http://www.chessgames.example/";
        adUrl[1] = "http://www.chessgames.example/forum.php?mod=viewthread&tid=2";
        adUrl[2] = "http://www.chessgames.example/forum.php?mod=viewthread&tid=196";
        pageView.itemsCount = 3;
        pageView.notifyDataSetChanged();
        pageView.SetItem(0);
        pageView.onValueChanged = onValueChanged;
        // The object survives scene loads, so the ConsoleIO added next carries on into the enter
        // scene.
        DontDestroyOnLoad(DontDestroyOnLoadObject);
        DontDestroyOnLoadObject.AddComponent(typeof(ConsoleIO));
    }
    void Update() {
        { //滑动
            frame++;
            // frame counts Update calls, so the slide changes every 200 frames; with three slides
            // num goes 1, 2, 0, 1 and so on.
            if (frame % 200 == 0) {
                num++;
                if (num >= ad.Count) {
                    num = 0;
                }
                if (ad.ContainsKey(num)) {
                    image.sprite = ad[num];
                    pageView.SetItem(num);
                }
            }
        }
        // Buttons unlock once the update check ends and the engine is ready; otherwise, after 800
        // frames, the check counts as timed out unless a forced update is pending.
        if (CheckUpdate.status == CheckUpdate.statusName.End) {
            if (ConsoleIO.isUcciOk) {
                ShowButton();
            }
        } else if (frame > 800 && CheckUpdate.status != CheckUpdate.statusName.ForceUpdate) {
            // These texts are rewritten every frame once this branch is reached, and an engine
            // failure replaces the timeout message.
            info.text = "连接超时！";
            if (ConsoleIO.isUcciOk) {
                ShowButton();
            } else {
                info.text = "象棋引擎初始化错误！";
            }
        }
    }
    void ShowButton() {
        SingePlayerGameButton.interactable = true;
        EndGameButton.interactable = true;
        DoublePlayerGameButton.interactable = true;
        PlaceGameButton.interactable = true;
    }
    /// <summary>
    /// Keeps num in step with a swipe, so the timer continues from the page shown and onClickAd
    /// opens that page's link.
    /// </summary>
    void onValueChanged(int i) {
        num = i;
        if (ad.ContainsKey(num)) {
            image.sprite = ad[num];
            pageView.SetItem(num);
        }
    }
    public void onClickAd() {
        if (adUrl.ContainsKey(num)) {
            Application.OpenURL(adUrl[num]);
        }
    }

    public void seo(string url) {
        WWW www = new WWW(url);
        StartCoroutine(WaitForSeo(www));
    }
    /// <summary>
    /// Waits for the request to finish and only logs a failure; the response itself is not used.
    /// </summary>
    IEnumerator WaitForSeo(WWW www) {
        yield return www;
        // check for errors
        if (www.error != null) {
            Debug.Log("fail to request..." + www.error);
        }
    }
    /// <summary>
    /// This and NetworkGameButton set no flag, so the enter scene sees whatever SingePlayerGame
    /// flags are already set.
    /// </summary>
    public void OnSingePlayerGameButton() {
        Application.LoadLevel("enter");
    }
    public void OnEndGameButton() {
        SingePlayerGame.isEndGame = true;
        Application.LoadLevel("enter");
    }
    public void OnDoublePlayerGameButton() {
        SingePlayerGame.isDoublePlayerGame = true;
        Application.LoadLevel("enter");
    }
    public void OnPlaceGameButton() {
        SingePlayerGame.isPlaceGame = true;
        Application.LoadLevel("enter");
    }
    public void NetworkGameButton() {
        Application.LoadLevel("enter");
    }
}
