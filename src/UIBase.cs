/*
 * Loads scenes asynchronously, one at a time. While a load is running, loadingScene holds the
 * scene name and further requests are ignored. Before loading, the banner is hidden or shown
 * according to the scene name. If progressText is set, the percentage is shown every 0.2 s until
 * the load ends. A static helper tells whether the mouse or any touch is over a UI element.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIBase : MonoBehaviour
{
	[SerializeField]
	public Text progressText;	//　ロードの進行状況を表示するテキスト

	protected string loadingScene;

	private void Awake()
	{
	}

	private void Start()
	{


	}

	private void Update()
	{


	}

	/// <summary>
	/// タッチがUIにおこなわれているかどうかを判定する
	/// </summary>
	public static bool IsPointerOverEventSystemGameObject()
	{
		if (EventSystem.current != null)
		{
			if ( EventSystem.current.IsPointerOverGameObject() == true )
			{
				return true;
			}

			// Checks each touch by fingerId, since the call without an argument covers only the
			// mouse pointer.
			for ( int i = 0; i < Input.touches.Length; i++ )
			{
				if ( EventSystem.current.IsPointerOverGameObject( Input.touches[i].fingerId ) == true )
				{
					return true;
				}
			}
		}

		return false;
	}

	public void StartLoadScene( string sceneName )
	{
		if( loadingScene != null )
		{
			return;
		}

		StartCoroutine( LoadScene( sceneName ) );
	}

	private IEnumerator LoadScene( string sceneName)
	{
		//同じシーンのロードは行わない
		if( sceneName.Equals(loadingScene) )
		{
			yield break;
		}

		loadingScene = sceneName;

		if( AdsManager.instance != null )
		{
			// Scenes whose names start with "Level" hide the banner, "SelectLevel" and "Main" show
			// it, and any other scene leaves it as it is.
			if( sceneName.StartsWith( "Level" ) )
			{
				AdsManager.instance.HideDefaultBanner();
			}
			else if( sceneName == "SelectLevel" )
			{
				AdsManager.instance.ShowDefaultBanner();
			}
			else if ( sceneName == "Main" )
			{
				AdsManager.instance.ShowDefaultBanner();
			}
		}

		AsyncOperation async = Application.LoadLevelAsync ( sceneName );

		if( progressText != null )
		{
			while ( !async.isDone )
			{
				// Progress 0.456 is floored to 45 and shown as "Loading ..45%".
				progressText.text = "Loading .." + Mathf.FloorToInt(async.progress*100) + "%";

				yield return new WaitForSeconds(0.2f);
			}
		}

		yield return async;

		// Cleared so that StartLoadScene accepts a new request.
		loadingScene = null;
	}

}
