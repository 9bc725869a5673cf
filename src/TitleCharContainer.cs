/*
 * Holds one column of TitleChar pages and flips between them like a split-flap display: one half
 * of the current page closes while the matching half of the next page opens. OpenDefaultChar picks
 * the shorter way round to defaultCharId and chains single flips through OnOpenedChar until the
 * count runs out. Each flip runs as a coroutine timed by Title's animCurve and reports back to
 * Title with containerId. A GameObject named "Title" must exist when Awake runs.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class TitleCharContainer:MonoBehaviour
{
	/// <summary>
	/// Sent back with every callback to Title, so Title can tell the columns apart.
	/// </summary>
	public int			containerId;
	/// <summary>
	/// Index into chars of the page now showing. It wraps at both ends.
	/// </summary>
	[HideInInspector]
	public int			currentCharId;
	public int			defaultCharId;
	public TitleChar[]	chars;

	private Title		title;
	private float		autoDuration;			// めくり 所要時間（秒）
	/// <summary>
	/// Set true whenever any flip starts and set false by each completion callback.
	/// </summary>
	[HideInInspector]
	public bool			isOpeningOrClosing;		// めくり中か？
	/// <summary>
	/// Flips still to do, with a sign: positive means next, negative means previous, and zero means
	/// no automatic flipping.
	/// </summary>
	private int			autoTurnPages;			// 自動めくり量


	//=========================================================================
	//フィールド

	/// <summary>
	/// めくり方向
	/// </summary>
	private enum TurnDirect
	{
		None,
		Next,
		Previous
	};

	
	//=========================================================================
	//メソッド

    private void Awake()
    {
        title = GameObject.Find("Title").GetComponent<Title>();
    }

	/// <summary>
	/// キャラクター画像を表示する（一枚目専用）
	/// </summary>
	public void OpenFirstChar( float duration )
	{
		// Only opens a page; nothing is closed first.
		currentCharId = defaultCharId;

		StartOpenUpper( currentCharId, duration, OnOpenedFirstChar );
	}

	/// <summary>
	/// デフォルトキャラクター画像をめくる
	/// </summary>
	public void OpenDefaultChar( float duration )
	{
		autoDuration = duration;

		int turnPages;
		TurnDirect turnDirect = GetTurnDirect( defaultCharId, out turnPages );
		if( turnDirect == TurnDirect.None )
		{
			// The target is already showing, so Title is told at once and no animation runs.
			OnOpenedChar( defaultCharId );
		}
		else if( turnDirect == TurnDirect.Next )
		{
			autoTurnPages = turnPages;
			OpenNextChar( duration );
		}
		else if( turnDirect == TurnDirect.Previous )
		{
			autoTurnPages = turnPages;
			OpenPreviousChar( duration );
		}
	}

	/// <summary>
	/// 次のキャラクター画像をめくる
	/// </summary>
	public void OpenNextChar( float duration )
	{
		//現在の画像を閉じる
		if( currentCharId >= 0 )
		{
			// Closes the lower half of the old page while the upper half of the new page opens,
			// which makes up one downward flip.
			StartCloseLower( currentCharId, duration, OnClosedChar );
		}

		//次の画像データ
		if( currentCharId < chars.Length - 1 )
		{
			// Wraps from the last page back to 0.
			currentCharId++;
		}
		else if( currentCharId == chars.Length - 1 )
		{
			currentCharId = 0;
		}

		StartOpenUpper( currentCharId, duration, OnOpenedChar );
	}

	/// <summary>
	/// 前のキャラクター画像をめくる
	/// </summary>
	public void OpenPreviousChar( float duration )
	{
		//現在の画像を閉じる
		if( currentCharId >= 0 )
		{
			StartCloseUpper( currentCharId, duration, OnClosedChar );
		}

		//前の画像データ
		if( currentCharId == 0 )
		{
			// Wraps from 0 to the last page; any negative index is reset to 0.
			currentCharId = chars.Length - 1;
		}
		else if( currentCharId > 0 )
		{
			currentCharId--;
		}
		else
		{
			currentCharId = 0;
		}

		StartOpenLower( currentCharId, duration, OnOpenedChar );
	}

	/// <summary>
	/// めくり方向とページ量を取得する
	/// </summary>
	private TurnDirect GetTurnDirect( int charId, out int turnPages )
	{
		// Example with 10 pages, current 8 and target 1. dNext is -7, so dNextAbs = 1 + (10 - 8) =
		// 3 and dPrevious = -7, and the result is Next with 3. With current 2 and target 7, both
		// ways give 5 (Next 5, Previous -5). Since the test is strictly less, ties go to Previous.
		turnPages = 0;
		if( currentCharId == charId )
		{
			return TurnDirect.None;
		}

		int	length	= chars.Length;

		//先にめくった方が短くなるようにする
		int dNext		= charId - currentCharId;
		int dNextAbs;
		int dPrevious;
		if( dNext > 0 )
		{
			dNextAbs	= dNext;
			dPrevious	= -currentCharId - (length - charId);
		}
		else
		{
			dNextAbs	= charId + (length - currentCharId);
			dPrevious	= dNext;
		}

		if( Mathf.Abs( dNextAbs ) < Mathf.Abs( dPrevious ) )
		{
			turnPages = dNextAbs;
			return TurnDirect.Next;
		}
		else
		{
			turnPages = dPrevious;
			return TurnDirect.Previous;
		}
	}

	/// <summary>
	/// キャラクター画像を開いた時のコールバック
	/// </summary>
	private void OnOpenedFirstChar( int charId )
	{
		isOpeningOrClosing = false;

		title.OnOpenedFirstChar( containerId, charId );
	}

	/// <summary>
	/// キャラクター画像を開いた時のコールバック
	/// </summary>
	private void OnOpenedChar( int charId )
	{
		// Counts autoTurnPages toward zero and starts one more flip while it is non-zero. With 3,
		// the first flip comes from OpenDefaultChar and two more are chained here, so Title hears
		// about it only after the third.
		if( autoTurnPages != 0 )
		{
			//目的の画像にたどり着いていないうちは、別の画像をめくる
			if( autoTurnPages > 0 )
			{
				autoTurnPages--;
				if( autoTurnPages > 0 )
				{
					OpenNextChar( autoDuration );
					return;
				}
			}
			else
			{
				autoTurnPages++;
				if( autoTurnPages < 0 )
				{
					OpenPreviousChar( autoDuration );
					return;
				}
			}
		}

		isOpeningOrClosing = false;

		title.OnOpenedChar( containerId, charId );
	}

	/// <summary>
	/// キャラクター画像を閉じた時のコールバック
	/// </summary>
	private void OnClosedChar( int charId )
	{
		isOpeningOrClosing = false;

		// The closed page is hidden so it no longer draws behind the new one.
		chars[charId].SetActive( false );

		title.OnClosedChar( containerId, charId );
	}

	/// <summary>
	/// 画像を開くアニメ開始
	/// </summary>
	private void StartOpenUpper( int charId, float duration, UnityAction<int> callback )
	{
		isOpeningOrClosing = true;

		// Puts the lower half at rest (180°) first, then swings the upper half from folded (180°)
		// to rest (90°).
		chars[charId].OpenCloseLower( Mathf.Sin( Mathf.PI ), Mathf.Cos( Mathf.PI ) );
		StartCoroutine( OpenCloseUpper( true, charId, 180f, 90f, duration, callback ) );
	}

	/// <summary>
	/// 画像を閉じるアニメ開始
	/// </summary>
	private void StartCloseUpper( int charId, float duration, UnityAction<int> callback )
	{
		isOpeningOrClosing = true;

		StartCoroutine( OpenCloseUpper( false, charId, 90f, 180f, duration, callback ) );
	}

	/// <summary>
	/// 画像を開くアニメ開始
	/// </summary>
	private void StartOpenLower( int charId, float duration, UnityAction<int> callback )
	{
		isOpeningOrClosing = true;

		// Puts the upper half at rest (90°) first, then swings the lower half from 90° to its rest
		// at 180°.
		chars[charId].OpenCloseUpper( Mathf.Sin( 0.5f * Mathf.PI ), Mathf.Cos( 0.5f * Mathf.PI ) );
		StartCoroutine( OpenCloseLower( true, charId, 90f, 180f, duration, callback ) );
	}

	/// <summary>
	/// 画像を閉じるアニメ開始
	/// </summary>
	private void StartCloseLower( int charId, float duration, UnityAction<int> callback )
	{
		isOpeningOrClosing = true;

		StartCoroutine( OpenCloseLower( false, charId, 180f, 90f, duration, callback ) );
	}

	/// <summary>
	/// 画像を開閉するアニメ（上部）
	/// </summary>
	private IEnumerator OpenCloseUpper( bool isOpen, int charId, float fromDegree, float toDegree, float duration, UnityAction<int> callback )
	{
		bool	isActive		= false;
		float	startTime		= Time.time;
		float	rotate			= toDegree - fromDegree;
		float	radAngle;
		while( Time.time - startTime < duration )
		{
			// The curve value at elapsed/duration scales the full sweep; for 180→90 with the curve
			// at 0.5, the angle is 135°.
			float angle		= fromDegree + rotate * title.animCurve.Evaluate( ( Time.time - startTime ) / duration );
			float dAngle	= Mathf.Abs( angle - fromDegree );
			radAngle		= angle * Mathf.Deg2Rad;

			chars[charId].OpenCloseUpper( Mathf.Sin( radAngle ), Mathf.Cos( radAngle ) );

			if( isOpen )
			{
				// An opening page turns visible once it has moved more than 2°. A closing page is
				// hidden after 88°, which is almost the whole 90° sweep.
				if( !isActive && dAngle > 2f )
				{
					isActive = true;
					chars[charId].SetActive( isActive );
				}
			}
			else
			{
				if( dAngle > 88f )
				{
					isActive = false;
					chars[charId].SetActive( isActive );
				}
			}

			yield return null;
		}

		// Snaps to the exact end angle, because the last frame of the loop can stop short of it.
		radAngle = toDegree * Mathf.Deg2Rad;
		chars[charId].OpenCloseUpper( Mathf.Sin( radAngle ), Mathf.Cos( radAngle ) );

		callback( charId );
	}

	/// <summary>
	/// 画像を開閉するアニメ（下部）
	/// </summary>
	private IEnumerator OpenCloseLower( bool isOpen, int charId, float fromDegree, float toDegree, float duration, UnityAction<int> callback )
	{
		bool isActive	= false;
		float startTime		= Time.time;
		float rotate		= toDegree - fromDegree;
		float radAngle;
		while( Time.time - startTime < duration )
		{
			float angle		= fromDegree + rotate * title.animCurve.Evaluate( ( Time.time - startTime ) / duration );
			float dAngle	= Mathf.Abs( angle - fromDegree );
			radAngle		= angle * Mathf.Deg2Rad;

			chars[charId].OpenCloseLower( Mathf.Sin( radAngle ), Mathf.Cos( radAngle ) );

			if( isOpen )
			{
				if( !isActive && dAngle > 2f )
				{
					isActive = true;
					chars[charId].SetActive( isActive );
				}
			}
			else
			{
				if( dAngle > 88f )
				{
					isActive = false;
					chars[charId].SetActive( isActive );
				}
			}

			yield return null;
		}

		radAngle = toDegree * Mathf.Deg2Rad;
		chars[charId].OpenCloseLower( Mathf.Sin( radAngle ), Mathf.Cos( radAngle ) );

		callback( charId );
	}
}
