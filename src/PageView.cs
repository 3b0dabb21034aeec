/*
 * Clones the item template once per index under this object, named by index. Page p and the child
 * named itemsCount - p - 1 are matched the same way in SetItem and OnClickItem.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PageView : MonoBehaviour {
	public GameObject item;
	public delegate void  OnValueChanged (int i);
	public OnValueChanged onValueChanged;
	Dictionary<int, GameObject> items = new Dictionary<int, GameObject>();
	public int itemsCount = 1;

	/// <summary>
	/// Adds clones only for missing indices, so calling again after raising itemsCount adds just
	/// the new ones. The template is active only while cloning, so clones start active.
	/// </summary>
	public void notifyDataSetChanged()
	{
		item.SetActive (true);
		for (int i = 0; i < itemsCount; ++i) {
			if (!items.ContainsKey (i)) {
				items.Add (i, Object.Instantiate (item));
				items [i].transform.SetParent (this.transform);
				items [i].name = string.Empty + i;
				items [i].transform.localScale = Vector3.one;
			}
		}
		item.SetActive (false);
	}

	/// <summary>
	/// With itemsCount 5, page 0 turns child "4" red and dims all other children.
	/// </summary>
	public void SetItem(int index)
	{
		index = itemsCount - index - 1;
		for (int i = 0; i < this.transform.childCount; ++i)
		{
			Transform t = this.transform.GetChild (i);
			Image im = t.GetComponent<Image> ();
			if (t.name == string.Empty + index)
				im.color = new Color (1, 0, 0, 1);
			else
				im.color = new Color (1, 1, 1, 0.7f);
		}
	}

	public void OnClickItem(GameObject g)
	{
		int index = int.Parse (g.name);
		if (onValueChanged != null)
			onValueChanged (itemsCount - index - 1);
	}
}
