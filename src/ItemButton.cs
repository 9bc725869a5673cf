/*
 * Binds one item record (item, icon sprite and count) to a UI button. Assigning itemData copies
 * the sprite and count into the Image and Text children found in Awake, so it must happen after
 * Awake. Start connects the Button's click to OnClick, which passes this button to the callback
 * set through SetOnClickCallback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class ItemButtonData
{
	[SerializeField] public Item item;
	[SerializeField] public Sprite image;
	[SerializeField] public int num;
}

/**
 * アイテムボタンのスクリプト.
 * アニメーションもここで.
 */
public class ItemButton : MonoBehaviour
{
	[HideInInspector] public UnityEngine.Events.UnityAction<ItemButton> onClickCallback;
	[HideInInspector] public UnityEngine.Events.UnityAction<ItemButton> onPointerDown;
	[HideInInspector] public UnityEngine.Events.UnityAction<ItemButton> onPointerUp;
	
	[HideInInspector] public Image image;
	[HideInInspector] public Text num;

	Button button;

	ItemButtonData _itemData;
	public ItemButtonData itemData {
		get {
			return this._itemData;
		}
		set {
			// The record is stored by reference. Later changes to its num show on screen only when
			// the text is set again.
			this._itemData = value;
			this.image.sprite = value.image;
			this.num.text = value.num.ToString ();
		}
	}

	void Awake ()
	{
		this.button = this.gameObject.GetComponent<Button> ();
		this.image = transform.FindChild ("Image").GetComponent<Image> ();
		this.num = transform.FindChild ("Num").GetComponent<Text> ();
	}

	void Start ()
	{
		this.button.onClick.AddListener (OnClick);
	}

	public void SetOnClickCallback (UnityEngine.Events.UnityAction<ItemButton> callback)
	{
		onClickCallback = callback;
	}

	public void OnClick ()
	{
		// Clicks arriving before a callback is set find onClickCallback null.
		this.onClickCallback (this);
	}

	public void SetEnabled (bool enabled)
	{
		this.button.interactable = enabled;
	}
}
