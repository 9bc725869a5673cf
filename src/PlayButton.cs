/*
 * Pressable 3D button: Start caches the child named Button and a floorPosition raised by height
 * times the vertical scale, and the PushDown coroutine sinks the button while carrying a target
 * object above it.
 */
using UnityEngine;
using System.Collections;

public class PlayButton : MonoBehaviour {
	public float height = 0.24f;

	[HideInInspector]
	public Vector3 floorPosition;
	GameObject button;

	void Start()
	{
		button = transform.FindChild ("Button").gameObject;
		floorPosition = transform.position + Vector3.up * (height * transform.localScale.y);
	}

	/// <summary>
	/// Start must have run first because button is only set there. With the default height of 0.24,
	/// the button drops 0.12 units over about 0.2 seconds, and the target stays height + 0.2 above
	/// it.
	/// </summary>
	public IEnumerator PushDown (GameObject target)
	{
		float duration = 0.2f;
		Vector3 startPos = button.transform.position;
		Vector3 endPos = startPos + Vector3.down * (height - 0.1f - 0.02f);
		float time = 0f;
		while (time < 1f) {
			time += Time.deltaTime / duration;
			button.transform.position = Vector3.Lerp(startPos, endPos, time);
			target.transform.position = Vector3.Lerp(startPos, endPos, time) + Vector3.up * (height + 0.2f);
			yield return null;
		}
		button.transform.position = endPos;
		target.transform.position = endPos + Vector3.up * (height + 0.2f);
	}

}
