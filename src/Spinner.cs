/*
 * Runs a drop-down list. itemNames supplies the labels, and notifyDataSetChanged clones the
 * template into listView once per index. Clicking a clone shows its label on the button, closes
 * the list and reports the index through onValueChanged.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Spinner : MonoBehaviour {
	public GameObject listView;
	public GameObject item;
	public Text choice;
	public delegate void  OnValueChanged (int i);
	public OnValueChanged onValueChanged;
	Dictionary<int, GameObject> items = new Dictionary<int, GameObject>();
	public Dictionary<int, string> itemNames = new Dictionary<int, string>();

	// Use this for initialization
	void Start () {
		listView.SetActive(false);
		item.SetActive (false);
		choice = transform.FindChild ("Button").FindChild ("Text").GetComponent<Text> ();
		notifyDataSetChanged ();
	}

	/// <summary>
	/// Clones are reused by index, and when itemNames shrinks the extras are deactivated rather
	/// than removed. itemNames must use keys 0 to Count - 1, since they are read by loop index.
	/// </summary>
	public void notifyDataSetChanged()
	{
		item.SetActive (true);
		for (int i = 0; i < itemNames.Count; ++i)
		{
			if (!items.ContainsKey (i))
			{
				items.Add(i, Object.Instantiate(item));
				items[i].transform.SetParent(listView.transform);
				items[i].name = string.Empty + i;
			}
			items[i].SetActive(true);
			Text t = items[i].transform.FindChild("Text").GetComponent<Text>();
			t.text = itemNames[i];
		}
		for (int i = itemNames.Count; i < items.Count; ++i)
		{
			items[i].SetActive (false);
		}
		item.SetActive(false);
	}

	public void OnClick()
	{
		listView.SetActive (!listView.activeSelf);
	}

	public void OnClickItem(GameObject g)
	{
		int index = int.Parse (g.name);
		choice.text = itemNames[index];
		listView.SetActive (false);
		if (onValueChanged != null)
			onValueChanged (index);
	}
}
