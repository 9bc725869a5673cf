/*
 * Drives a popup through the Animator states "Open" and "Close" on layer 0. Open and Close only
 * set a state and start the clip. Update then checks every frame until that clip's normalized time
 * reaches 0.99 and calls OnOpenedPanel or OnClosedPanel, which subclasses can override. A dim
 * full-canvas backdrop can be added: it fades in on Open, fades out on Close, and is destroyed
 * once the close finishes.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupPanel : MonoBehaviour
{
	[HideInInspector]
	public bool isOpened;

	/// <summary>
	/// ポップアップの状態
	/// </summary>
	private enum PanelState
	{
		Idle,
		Opening,
		Closing
	};

	/// <summary>
	/// ポップアップの状態
	/// </summary>
	private PanelState state;

	/// <summary>
	/// 背景オブジェクト
	/// </summary>
	private GameObject background;

	/// <summary>
	/// 背景を有効にするフラグ
	/// </summary>
	public bool createBackground	= true;

	/// <summary>
	/// 背景の色
	/// </summary>
	public Color backgroundColor	= new Color(0.039215688f, 0.039215688f, 0.039215688f, 0.6f);

	/// <summary>
	/// ポップアップが開いた直後に実行
	/// </summary>
	protected virtual void OnOpenedPanel()
	{
		// isOpened turns true only when the open animation has finished; Close clears it at once.
		isOpened = true;
	}

	/// <summary>
	/// ポップアップが完全に閉じた直後に実行
	/// </summary>
	protected virtual void OnClosedPanel()
	{
		if( background != null )
		{
			Sprite sprite = background.GetComponent<Image>().sprite;
			Destroy( sprite.texture );
			Destroy( sprite );
		}
		Destroy( background );
		this.gameObject.SetActive( false );
	}

	void Update()
	{
		if( state == PanelState.Idle )
		{
			return;
		}

		Animator anim = GetComponent<Animator>();

		if( state == PanelState.Opening )
		{
			if( anim.GetCurrentAnimatorStateInfo( 0 ).IsName( "Open" ) )
			{
				// Treats 99% of the clip as done, so the callback fires once.
				if( anim.GetCurrentAnimatorStateInfo( 0 ).normalizedTime >= 0.99f )
				{
					state = PanelState.Idle;
					OnOpenedPanel();
				}
			}
		}
		else if( state == PanelState.Closing )
		{
			if( anim.GetCurrentAnimatorStateInfo( 0 ).IsName( "Close" ) )
			{
				if( anim.GetCurrentAnimatorStateInfo( 0 ).normalizedTime >= 0.99f )
				{
					state = PanelState.Idle;
					OnClosedPanel();
				}
			}
		}
	}

	/// <summary>
	/// ポップアップを開く
	/// </summary>
	public virtual void Open()
	{
		state = PanelState.Opening;
		// Starts at zero scale until the Open animation drives the scale.
		this.transform.localScale = Vector3.zero;

		this.gameObject.SetActive( true );

		if( createBackground )
		{
			AddBackground();
		}

		Animator anim = GetComponent<Animator>();
		// Open is only replayed when the Animator is in "Close". In any other state no clip is
		// started, and Update waits for "Open" to become current.
		if( anim.GetCurrentAnimatorStateInfo( 0 ).IsName( "Close" ) )
		{
			anim.Play( "Open" );
		}
	}

	/// <summary>
	/// ポップアップを閉じる
	/// </summary>
	public virtual void Close()
	{
		isOpened = false;
		state = PanelState.Closing;

		Animator anim = GetComponent<Animator>();
		if( anim.GetCurrentAnimatorStateInfo( 0 ).IsName( "Open" ) )
		{
			anim.Play( "Close" );
		}

		if( createBackground )
		{
			RemoveBackground();
		}
	}

	/// <summary>
	/// 背景オブジェクト生成
	/// </summary>
	private void AddBackground()
	{
		// A 1x1 texture in backgroundColor is stretched to the canvas size to give a flat tint.
		Texture2D texture	= new Texture2D( 1, 1 );
		texture.SetPixel( 0, 0, backgroundColor );
		texture.Apply();

		Rect rect = new Rect( 0, 0, texture.width, texture.height );
		Sprite sprite = Sprite.Create( texture, rect, new Vector2( 0.5f, 0.5f ), 1 );

		background	= new GameObject( "PopupBackground" );
		Image image	= background.AddComponent<Image>();

		image.material.mainTexture = texture;
		image.sprite = sprite;

		// Starts fully transparent and fades in over 0.4 s.
		image.canvasRenderer.SetAlpha( 0.0f );
		image.CrossFadeAlpha( 1.0f, 0.4f, false );

		GameObject canvas = GameObject.Find("Canvas");
		background.transform.localScale = new Vector3( 1f, 1f, 1f );
		// Requires a GameObject named "Canvas"; the backdrop copies its size.
		background.GetComponent<RectTransform>().sizeDelta = canvas.GetComponent<RectTransform>().sizeDelta;
		background.transform.SetParent( canvas.transform, false );
		// Takes the panel's sibling index, which moves the panel one place later so it draws above
		// the backdrop.
		background.transform.SetSiblingIndex( this.transform.GetSiblingIndex() );
	}

	/// <summary>
	/// 背景オブジェクト廃棄
	/// </summary>
	private void RemoveBackground()
	{
		//背景をフェードアウト
		Image image = background.GetComponent<Image>();

		if( image != null )
		{
			// Fades out over 0.2 s; OnClosedPanel destroys the object after the close animation.
			image.CrossFadeAlpha( 0.0f, 0.2f, false );
		}
	}
}
