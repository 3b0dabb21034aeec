/*
 * Start gives every Spinner in levels the same nine level names and hooks its change callback, so
 * a choice in any spinner updates all captions and sets Game.depth.
 */
using UnityEngine;
using System.Collections.Generic;

public class Level : MonoBehaviour {
    public Spinner[] levels;
    Dictionary<int, string> itemNames = new Dictionary<int, string>();
    void Start() {
        itemNames.Add(0, "小白");
        itemNames.Add(1, "菜鸟");
        itemNames.Add(2, "新手");
        itemNames.Add(3, "入门");
        itemNames.Add(4, "初级");
        itemNames.Add(5, "中级");
        itemNames.Add(6, "高级");
        itemNames.Add(7, "大师");
        itemNames.Add(8, "特级大师");
        for (int i = 0; i < levels.Length; i++) {
            levels[i].itemNames = itemNames;
            levels[i].notifyDataSetChanged();
            levels[i].onValueChanged = OnValueChanged;
        }
    }

    void OnValueChanged(int index) {
        for (int i = 0; i < levels.Length; i++) {
            // Every spinner's caption follows the latest choice, whichever spinner raised it.
            levels[i].choice.text = itemNames[index];
        }
        // Depth is index + 1, plus index - 5 more above index 5: index 5 gives 6, index 6 gives 8,
        // index 8 gives 12.
        Game.depth = index + 1;
        if (index > 5) {
            Game.depth += index - 5;
        }
        Debug.Log(Game.depth);
    }
}
