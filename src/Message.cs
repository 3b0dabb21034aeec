/*
 * Runs a pop-up panel. ShowMessage fills the text, sizes the panel to fit, moves it to the given
 * anchored position and chooses which buttons show. The panel hides by moving to (-10000, -10000)
 * when a button is clicked or, when it has no positive button, after a timed coroutine. Callbacks
 * passed to ShowMessage are stored and later run by OnClick and OnNegativeClick. The short
 * overloads fill in an empty button name, position (0, 0) and 1 second.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class Message : MonoBehaviour {

	public delegate void OnClickButton();
	public OnClickButton onClickButton;
	public OnClickButton onNegativeClickButton;
	GameObject button;
	Text buttonName;
	Text text;
	RectTransform rectTransform;

	// Use this for initialization
	void Start () {
		text = gameObject.transform.FindChild("Text").GetComponent<Text> ();
		rectTransform = gameObject.GetComponent<RectTransform>();
		var t = gameObject.transform.FindChild("ButtonList").FindChild("PositiveButton");
		if (t != null)
		{
			button = t.gameObject;
			buttonName = button.transform.FindChild("Text").GetComponent<Text>();
		}
	}

	public void OnClick()
	{
		rectTransform.anchoredPosition = new Vector2(-10000, -10000);
		if (onClickButton != null)
			onClickButton();
	}

	public void OnNegativeClick()
	{
		rectTransform.anchoredPosition = new Vector2(-10000, -10000);
		if (onNegativeClickButton != null)
			onNegativeClickButton();
	}

	public Text GetText()
	{
		return text;
	}

	public RectTransform GetRectTransform()
	{
		return rectTransform;
	}

	/// <summary>
	/// Height is the text's preferred height plus 14, plus 37 when the positive button shows; 20
	/// pixels of text with a button gives 71. type 2 also shows the negative button. Null callbacks
	/// keep whatever was stored before.
	/// </summary>
	public void ShowMessage (string message, string buttonName, Vector2 position, float time, int type = 0, OnClickButton onClickButton = null, OnClickButton onNegativeClickButton = null) {
		text.text = message;
		float height = text.preferredHeight + 14;
		if (buttonName != string.Empty)
		{
			height += 37;
			button.SetActive(true);
			this.buttonName.text = buttonName;
		}else if (button != null)
		{
			button.SetActive(false);
		}
		rectTransform.sizeDelta = new Vector2 (rectTransform.sizeDelta.x, height);
		rectTransform.anchoredPosition = position;
		// Stopping running coroutines first keeps an earlier message's timer from hiding this one
		// early.
		StopAllCoroutines();
		if(buttonName == string.Empty)
			StartCoroutine (Sleep(time));
		Transform negativeButton = gameObject.transform.FindChild("ButtonList").FindChild("NegativeButton");
		if (type == 2)
		{
			if (negativeButton != null)
				negativeButton.gameObject.SetActive(true);
		}else
		{
			if(negativeButton != null)
				negativeButton.gameObject.SetActive(false);
		}
		if (onClickButton != null)
			this.onClickButton = onClickButton;
		if (onNegativeClickButton != null)
			this.onNegativeClickButton = onNegativeClickButton;
	}

	IEnumerator Sleep(float time)
	{
		yield return new WaitForSeconds (time);
		rectTransform.anchoredPosition = new Vector2(-10000, -10000);
	}
	
	public void ShowMessage (string message, string buttonName, float time) {
		ShowMessage(message, buttonName, new Vector2 (0, 0), time);
	}

	public void ShowMessage (string message, string buttonName) {
		ShowMessage(message, buttonName, 1);
	}

	public void ShowMessage (string message, Vector2 position) {
		ShowMessage(message, string.Empty, position, 1);
	}

	public void ShowMessage (string message, float time) {
		ShowMessage(message, string.Empty, time);
	}

	public void ShowMessage (string message) {
		ShowMessage(message, string.Empty);
	}
}
