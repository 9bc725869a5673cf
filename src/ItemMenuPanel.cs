/*
 * Merges item counts supplied at runtime into the items array set up in the Inspector, then
 * instantiates one ItemButton under this panel for each item with a positive count. UpdateItem
 * then lowers the shown count after an item is used. ItemMenuData pairs an item type with a count.
 */
using System.Collections.Generic;
using UnityEngine;

/**
 * アプリ側からアイテムリストを取得して、ボタンを作成する.
 */
[System.Serializable]
public class ItemMenuData
{
	public int type;
	public int num;
	
	public ItemMenuData (int type, int num)
	{
		this.type = type;
		this.num = num;
	}
}

public class ItemMenuPanel : MonoBehaviour
{
	public UILevel ui;
	public GameObject itemButtonPrefab;
	public ItemButtonData[] items;

	List<ItemButton> itemButtonList = new List<ItemButton>();

	void Awake ()
	{
	}

	/**
	 * アプリからもらったデータをビルドデータにマージする.
	 */
	private void SetItemMenuList (List<ItemMenuData> itemMenuList)
	{
		// Each runtime entry updates only the first Inspector item with the same type. Entries
		// with no matching type are ignored.
		for (int i = 0; i < itemMenuList.Count; i++)
		{
			for (int j = 0; j < items.Length; j++)
			{
				if (items [j].item.type == itemMenuList [i].type)
				{
					items [j].num = itemMenuList [i].num;
					break;
				}
			}
		}
	}

	/**
	 * アイテムのメニューを作る（セットアップ関数）.
	 */ 
	public void CreateItemMenu (List<ItemMenuData> itemMenuList)
	{
		// An empty list returns before anything is built, so no buttons appear even for Inspector
		// items with positive counts.
		if (itemMenuList.Count <= 0)
		{
			return;
		}
		SetItemMenuList (itemMenuList);

		RectTransform itemButtonRT = itemButtonPrefab.GetComponent<RectTransform> ();
		GameObject itemButtonGO;
		ItemButton itemButton;
		int itemCount = 0;

		for (int i = 0; i < items.Length; i++)
		{
			if (items[i].num <= 0)
			{
				// アイテム所持数がゼロならスキップする
				continue;
			}

			// アイテムボタン生成
			itemButtonGO = Instantiate (itemButtonPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			itemButton = itemButtonGO.GetComponent<ItemButton> ();
			
			// アイテムデータ反映
			itemButton.itemData = items [i];

			itemButton.SetOnClickCallback (ui.OnClickItemButton);

			// リストに登録しとく
			itemButtonList.Add (itemButton);

			itemButtonGO.transform.SetParent (this.transform);
			itemButtonRT = itemButtonGO.GetComponent<RectTransform> ();
			itemButtonRT.localScale = Vector3.one;
			itemCount++;
		}
	}

	/// <summary>
	/// Every button whose item type matches loses one from its count. At zero the count stays at 0
	/// and the button is disabled, and the label is refreshed by hand because changing num does not
	/// update it.
	/// </summary>
	public void UpdateItem (Item item)
	{
		for (int j = 0; j < itemButtonList.Count; j++)
		{
			if (itemButtonList [j].itemData.item.type == item.type)
			{
				ItemButtonData data = itemButtonList [j].itemData;
				data.num--;
				if (data.num <= 0)
				{
					data.num = 0;
					itemButtonList [j].SetEnabled (false);
				}
				itemButtonList [j].num.text = data.num.ToString ();
			}
		}
	}
}
