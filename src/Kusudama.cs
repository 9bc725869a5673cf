/*
 * Plays a one-shot celebration: the object drops into view, splits open with confetti, calls back,
 * then rises and hides itself. Start fixes the resting and lowered positions from LevelManager's
 * static sizes, StartOpen runs the whole sequence as a single coroutine, and OnDestroy stops it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class Kusudama : MonoBehaviour
{
	public GameObject tamaL;
	public GameObject tamaR;
	public ParticleSystem congettiParticle;

	private Vector3 openPosition;
	/// <summary>
	/// Kept so OnDestroy can stop the running sequence.
	/// </summary>
	private IEnumerator openCoroutine;

	void Start (){
		transform.position = new Vector3 (0, LevelManager.cardSize.y + 4f, LevelManager.panelRowCount / 2f);
		openPosition = transform.position + Vector3.down * 4f;
	}
	
	void OnDestroy (){
		if(openCoroutine != null)
			StopCoroutine (openCoroutine);
	}

	public void StartOpen( UnityAction callback ){
		gameObject.SetActive (true);
		openCoroutine = Open (callback);
		StartCoroutine (openCoroutine);
	}

	IEnumerator Open( UnityAction callback )
	{
		Vector3 startPos = transform.position;
		float time = 0f;
		float duration = 0.8f;
		
		// time is normalized progress: with a 0.8 s duration at 60 fps each frame adds about
		// 0.021, so the drop takes about 48 frames.
		while(time < 1f){
			time += Time.deltaTime / duration;
			transform.position = Vector3.Lerp (startPos, openPosition, time);
			yield return null;
		}
		// Snaps exactly into place, since the last step can push time past 1.
		transform.position = openPosition;
		yield return new WaitForSeconds (1f);

		tamaL.transform.localRotation = Quaternion.Euler (new Vector3 (0, 0, 45));
		tamaR.transform.localRotation = Quaternion.Euler (new Vector3 (0, 0, -45));
		congettiParticle.gameObject.SetActive (true);
		yield return new WaitForSeconds (0.4f);

		SnsManager.Shot ();

		yield return new WaitForSeconds (1f);
		
		// Runs 2.4 s after landing (1 + 0.4 + 1 s of waits).
		if(callback != null)
			callback ();

		yield return new WaitForSeconds (3f);
		tamaL.transform.localRotation = Quaternion.Euler (new Vector3 (0, 0, 0));
		tamaR.transform.localRotation = Quaternion.Euler (new Vector3 (0, 0, 0));
		
		yield return new WaitForSeconds (0.5f);
		time = 0f;
		while(time < 1f){
			time += Time.deltaTime / duration;
			transform.position = Vector3.Lerp (openPosition, startPos, time);
			yield return null;
		}
		transform.position = startPos;
		// Hidden again, so the next StartOpen must reactivate it.
		gameObject.SetActive (false);
	}
}
