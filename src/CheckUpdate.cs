/*
 * Decides whether this build must, may or need not be updated, and shows the result in the info
 * text and a message dialog. Start waits briefly, then forces an update if more than 180 whole
 * days have passed since updateTime. Otherwise it either reuses a verdict cached in PlayerPrefs or
 * asks the server for version JSON. The static status moves from CheckTime to CheckUpdate, then to
 * one of the three verdicts, and to End once a non-forced verdict is shown. The update buttons
 * open a link and quit the app.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class CheckUpdate : MonoBehaviour {
    /// <summary>
    /// Compared with the server's versionCode and minVersionCode, and stored so a new build can
    /// tell the cache is stale; GetVersionName turns 103 into "1.0.3".
    /// </summary>
    private const int versionCode = 103;
    public static statusName status;
    public Message message;
    public Text info;

    private System.DateTime updateTime = new System.DateTime(2016, 3, 18);

    public enum statusName {
        Start=0,
        CheckTime,
        CheckUpdate,
        NotNeedToUpdate,
        NeedToUpdate,
        ForceUpdate,
        
        End = 8,
    }

    /// <summary>
    /// Comes from the server JSON or the cache; when it is null or empty, the update buttons fall
    /// back to the fixed page.
    /// </summary>
    public static string updateUrl = string.Empty;

    void Start () {
        status = statusName.CheckTime;
        StartCoroutine(init());
    }

    IEnumerator init() {
        yield return new WaitForSeconds(0.05f);
        // TimeSpan.Days counts whole days, so 181 days forces the update; this dialog's button
        // always opens the fixed page, not updateUrl.
        if ((System.DateTime.Now - updateTime).Days>180){
            status = statusName.ForceUpdate;
            info.text = "发现新版本请更新!";
            message.ShowMessage("发现新版本请更新", "确定", Vector2.zero, 60, 1, onClickupdateButton, null);
        }else{
            status = statusName.CheckUpdate;
            info.text = "正在检测版本更新...";
            checkUpdate();
        }
    }

    public void checkUpdate()
    {
        int year = PlayerPrefs.GetInt("year", 2015);
        int month = PlayerPrefs.GetInt("month", 1);
        int day = PlayerPrefs.GetInt("day", 1);
        // A stored code that differs from this build resets the date to the earliest default. This
        // makes days at least 3 and forces a fresh server request. If no code was ever saved, the
        // default 101 is used.
        if (PlayerPrefs.GetInt("versionCode", 101) != versionCode) {
            year = 2015;
            month = 1;
            day = 1;
            Debug.Log("版本号不同初始化日期");
        }
        System.DateTime oldDate = new System.DateTime(year, month, day);
        Debug.Log(oldDate.ToString());
        Debug.Log(System.DateTime.Now.ToString());

        int days = (System.DateTime.Now - oldDate).Days;
        // A negative count covers a clock set earlier than the stored date. For example, stored on
        // the 10th and checked on the 12th gives 2, so the cache is used.
        if (days>=3||days<0){
            WWW www = new WWW("http://www.gamestudio.example/update/update.php?platform=1&appId=2");
            StartCoroutine(WaitForUpdate(www));
            Debug.Log("检测更新");
        }else {
            Debug.Log("检测更新时间未超过3天");
            // With nothing cached, the verdict defaults to 1 (no update).
            int isVersionOK = PlayerPrefs.GetInt("isVersionOK", 1);
            updateUrl = PlayerPrefs.GetString("updateUrl", string.Empty);
            judgeupdateStatus(isVersionOK);
        }
    }

    //WWW 下载版本数据内容
    IEnumerator WaitForUpdate(WWW www)
    {
        yield return www;
        // On failure, nothing is saved and status stays CheckUpdate, so the next launch requests
        // again.
        if (www.error != null)
        {
            Debug.Log("fail to request..." + www.error);
        }
        else if (www.isDone)
        {
            Debug.Log(www.text);
            judgeupdate(www.text);
        }
    }

    public void judgeupdateStatus(int isVersionOK)
    {
        // Any other value leaves status as it was, so ShowMessageByupdateStatus shows nothing.
        switch (isVersionOK)
        {
            case 1:
                status = statusName.NotNeedToUpdate;
                Debug.Log("无需更新");
                break;
            case -1:
                status = statusName.NeedToUpdate;
                Debug.Log("需要更新");
                break;
            case -2:
                status = statusName.ForceUpdate;
                Debug.Log("强制更新");
                break;
            default:
                break;
        }
        ShowMessageByupdateStatus();
    }

    public string GetVersionName() {
        char[] ch = versionCode.ToString().ToCharArray();
        string result = string.Empty;
        for (int i = 0; i < ch.Length; i++) {
            if (i > 0) {
                result += '.';
            }
            result += ch[i];
        }
        return result;
    }

    public void ShowMessageByupdateStatus()
    {
        switch (status)
        {
            case statusName.NotNeedToUpdate:
                info.text = GetVersionName() + "已是最新版本!";
                // Only the non-forced verdicts reach End; ForceUpdate keeps its status.
                status = statusName.End;
                break;
            case statusName.NeedToUpdate:
                info.text = "发现新版本！";
                status = statusName.End;
                message.ShowMessage("发现新版本是否更新", "是", Vector2.zero, 60, 2, onClickupdateButtonInputUrl, null);
                break;
            case statusName.ForceUpdate:
                info.text = "发现新版本请更新！";
                message.ShowMessage("发现新版本请更新", "确定", Vector2.zero, 60, 1, onClickupdateButtonInputUrl, null);
                break;
            default:
                break;
        }
    }

    //judge update infomation
    public void judgeupdate(string info) {
        int isVersionOK = 0;
        SimpleJson.JSONNode jsonInfo = SimpleJson.JSONNode.Parse(info);
        // With a local code of 103 and a server code of 105, a minVersionCode of 104 gives -2
        // (forced) and 102 gives -1 (optional).
        if (jsonInfo["versionCode"].AsInt > versionCode)
        {
            if (jsonInfo["minVersionCode"].AsInt > versionCode) {
                isVersionOK = -2;
            }else {
                isVersionOK = -1;
            }
            // updateUrl changes only when a newer version exists; otherwise the current value is
            // saved unchanged.
            updateUrl = jsonInfo["updateUrl"].Value;
        }else{
            isVersionOK = 1;
        }
        judgeupdateStatus(isVersionOK);

        // The date is saved only after a successful response, which starts a new three-day window.
        PlayerPrefs.SetInt("year", System.DateTime.Now.Year);
        PlayerPrefs.SetInt("month", System.DateTime.Now.Month);
        PlayerPrefs.SetInt("day", System.DateTime.Now.Day);

        PlayerPrefs.SetInt("isVersionOK", isVersionOK);
        PlayerPrefs.SetInt("versionCode", versionCode);
        PlayerPrefs.SetString("updateUrl", updateUrl);
    }

    void onClickupdateButton() {
        Application.OpenURL("http://www.gamestudio.example/forum.php?mod=viewthread&tid=1");
        // Quits right after opening the page, so the old build does not keep running.
        Application.Quit();
    }

    void onClickupdateButtonInputUrl()
    {
        // With no link from the server or the cache, the fixed page is opened instead.
        if (updateUrl == null || updateUrl == string.Empty)
        {
            onClickupdateButton();
        }else
        {
            Application.OpenURL(updateUrl);
            Application.Quit();
        }
    }
}
