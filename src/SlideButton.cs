/*
 * Moves the object's local position from wherever it is to inPosition or outPosition, following an
 * animation curve over a set duration. The component is disabled as soon as a slide out begins and
 * enabled again only when a slide in ends.
 */
using System.Collections;
using UnityEngine;

public class SlideButton : MonoBehaviour
{
	[HideInInspector]
	public Vector3 inPosition;

	[HideInInspector]
	public Vector3 outPosition;

	public void SlideIn(AnimationCurve animCurve, float duration)
	{
		StartCoroutine( StartSlideAnimation(animCurve, duration, true) );
	}

	public void SlideOut(AnimationCurve animCurve, float duration)
	{
		StartCoroutine( StartSlideAnimation( animCurve, duration, false ) ); 
	}

	private IEnumerator StartSlideAnimation(AnimationCurve animCurve, float duration, bool isSlideIn)
	{
		float startTime = Time.time;
		Vector3 startPos = this.transform.localPosition;
		Vector3 moveDistance;

		if( isSlideIn == true )
		{
			// The distance is measured from the current position, so a slide started midway still
			// ends exactly on the target.
			moveDistance = inPosition - startPos;
		}
		else
		{
			this.enabled = false;
			moveDistance = outPosition - startPos ;
		}

		while( Time.time - startTime < duration)
		{
			this.transform.localPosition =  startPos + moveDistance * animCurve.Evaluate( ( Time.time - startTime) / duration);
			yield return 0;
		}

		// Snaps to the target, because the last loop frame can stop short of it.
		this.transform.localPosition = startPos + moveDistance;

		if( isSlideIn == true )
		{
			this.enabled = true;
		}
	}
}
