/*
 * Drives an on-screen tutorial pointer. SetPosition puts it at a world point's screen projection,
 * starts the hopping animation and shows a message. StartDrag instead loops a coroutine that
 * slides the pointer between two screen points. Both entry points stop any running drag first, so
 * only one coroutine moves the transform at a time. The Animator is fetched on first use because
 * Start does nothing.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;

public class Pointer : MonoBehaviour {

	public Text message;

	IEnumerator dragCoroutine;
	bool isDragging;
	Animator animator;
	
	// Use this for initialization
	void Start () {
	
	}

	void OnDestroy(){
		Stop ();
	}

	/// <summary>
	/// Also runs from OnDestroy, so a drag coroutine never outlives the pointer.
	/// </summary>
	public void Stop(){
		if (isDragging) {
			StopDrag ();
		}
	}

	public void StartHopping(){
		if (animator == null) {
			animator = GetComponent<Animator> ();
		}
		animator.SetBool ("IsHopping", true);
	}

	public void StopHopping(){
		if (animator == null) {
			animator = GetComponent<Animator> ();
		}
		animator.SetBool ("IsHopping", false);
	}

	public void SetPosition(Vector3 position, Quaternion rotation, string msg){
		if (isDragging) {
			StopDrag ();
		}
		if (!isActiveAndEnabled) {
			gameObject.SetActive (true);
		}
		StartHopping ();

		// The world position is projected to screen space because the pointer is placed in screen
		// coordinates.
		Vector3 pos = Camera.main.WorldToScreenPoint (position);

		transform.position = pos;
		transform.localRotation = rotation;
		message.transform.localRotation = rotation;
		message.text = msg;
	}

	public void StartDrag(Vector3 fromPosition, Vector3 toPosition){

		if (isDragging) {
			StopDrag ();
		}
		if (!isActiveAndEnabled) {
			gameObject.SetActive (true);
		}
		// The drag always uses an unrotated pointer and shows no hopping animation.
		Quaternion rotation = Quaternion.Euler (new Vector3 (0, 0, 0));
		transform.localRotation = rotation;
		message.transform.localRotation = rotation;
		StopHopping ();

		Vector3 fromPos = Camera.main.WorldToScreenPoint (fromPosition);
		Vector3 toPos = Camera.main.WorldToScreenPoint (toPosition);

		dragCoroutine = Drag (fromPos, toPos);
		StartCoroutine (dragCoroutine);
	}

	public void StopDrag(){

		if (dragCoroutine != null) {
			StopCoroutine (dragCoroutine);
		}

		isDragging = false;
	}

	/// <summary>
	/// Repeats forever until StopDrag is called. Each pass moves the pointer from start to end over
	/// 1.5 seconds, holds at the end, and pauses 0.5 seconds. The value of time can pass 1 on the
	/// last frame, so the position is snapped to toPosition.
	/// </summary>
	IEnumerator Drag(Vector3 fromPosition, Vector3 toPosition){
		isDragging = true;

		float duration = 1.5f;

		message.text = "Move";

		while(true){

			float time = 0f;

			transform.position = fromPosition;

			while(time <= 1f){

				time += Time.deltaTime / duration;
				transform.position = Vector3.Lerp (fromPosition, toPosition, time);

				yield return null;
			}

			transform.position = toPosition;

			yield return new WaitForSeconds (0.5f);
		}

	}
}
