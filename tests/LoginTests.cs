/*
 * Drives the login scene frame by frame and checks its startup quit, its update check, its ad
 * pager and its mode buttons. StartLogin loads the scene and runs a given number of frames before
 * it looks up the CheckUpdate and Login components, so the frame count decides how far startup has
 * run before a test acts. Update answers are fed straight to judgeupdate as JSON text rather than
 * fetched.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LoginTests : Host {
	CheckUpdate check;
	Login login;

	/// <summary>
	/// Both lookups come after the frames, so both objects must exist by then; a missing one makes
	/// GetComponent throw on null.
	/// </summary>
	void StartLogin (int frames) {
		Application.LoadLevel("login");
		Frame(frames);
		check = GameObject.Find("CheckUpdate").GetComponent<CheckUpdate>();
		login = GameObject.Find("Login").GetComponent<Login>();
	}

	[Fact]
	public void StartQuitsAtTheRefusedLicenceAndShowsTheForcedUpdate () {
		StartLogin(2);
		Assert.True(Application.quitted);
		// Engines counts this process's fairy-stockfish children that are not zombies; RunUntil
		// fails after 20000 frames with the captured console text as its message.
		RunUntil(() => Engines() == 0);
		Frame(4);
		Assert.Equal(CheckUpdate.statusName.ForceUpdate, CheckUpdate.status);
		Assert.Equal("发现新版本请更新", GameObject.Find("Message").GetComponent<Message>().GetText().text);
	}

	[Fact]
	public void UpdateCheckJudgesTheAnswerStoresItAndUsesItForThreeDays () {
		StartLogin(6);
		// Three answers step through the cases: 104 with a minimum of 100 offers an update and
		// stores isVersionOK as -1, a minimum of 104 forces it, and 103 alone stores today's day.
		check.judgeupdate("{\"versionCode\":104,\"minVersionCode\":100,\"updateUrl\":\"http://update.example/\"}");
		Assert.Equal("发现新版本是否更新", check.message.GetText().text);
		Assert.Equal("http://update.example/", CheckUpdate.updateUrl);
		Assert.Equal(-1, PlayerPrefs.GetInt("isVersionOK", 0));
		check.judgeupdate("{\"versionCode\":104,\"minVersionCode\":104}");
		Assert.Equal(CheckUpdate.statusName.ForceUpdate, CheckUpdate.status);
		check.judgeupdate("{\"versionCode\":103}");
		Assert.Equal(DateTime.Now.Day, PlayerPrefs.GetInt("day", 0));
		check.info.text = string.Empty;
		// Right after a stored answer the check is skipped and shows the current version; setting
		// the stored year to 2015 makes the answer old, so a request is made, and here it fails.
		check.checkUpdate();
		Assert.Equal("1.0.3已是最新版本!", check.info.text);
		Assert.Contains("检测更新时间未超过3天", log.ToString());
		log.GetStringBuilder().Clear();
		PlayerPrefs.SetInt("year", 2015);
		check.checkUpdate();
		RunUntil(() => log.ToString().Contains("fail to request..."));
	}

	[Fact]
	public void LoginScreenTurnsTheAdsAndOpensTheModesOnceCheckedAndTheEngineAnswered () {
		StartLogin(201);
		Assert.Same(login.ads[0], login.image.sprite);
		Assert.Equal(new Color(1, 0, 0, 1), login.pageView.transform.FindChild("1").GetComponent<Image>().color);
		login.pageView.OnClickItem(login.pageView.transform.FindChild("0").gameObject);
		Assert.Same(login.ads[1], login.image.sprite);
		login.onClickAd();
		Assert.Contains("OpenURL http://www.chessgames.example/forum.php?mod=viewthread&tid=196", log.ToString());
		Assert.False(login.PlaceGameButton.interactable);
		check.judgeupdate("{\"versionCode\":103}");
		// The buttons turn on only after an update answer and the engine's reply, so RunUntil
		// waits for both.
		RunUntil(() => login.SingePlayerGameButton.interactable && login.PlaceGameButton.interactable);
	}

	[Fact]
	public void ModeButtonLoadsTheEnterSceneThenTheChessSceneInThatMode () {
		// Chess invokes the named method by reflection, then runs one frame to reach Enter and 122
		// more to reach Board.
		Chess("OnPlaceGameButton");
		Assert.Equal(1, Game.mode);
		Assert.True(UI.instance.Place.activeSelf);
		Assert.Equal("步数：0", UI.instance.MoveNum.text);
	}
}
