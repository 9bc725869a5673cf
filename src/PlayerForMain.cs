/*
 * Animates a character outside the level logic. Move walks it in a straight line between two
 * points while the Speed parameter is up, and Dron plays the IsDron animation, a sound and a
 * pooled smoke effect before hiding it. Both are coroutines the caller must start, and they need
 * Start to have fetched the Animator first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerForMain : MonoBehaviour
{

	#region Animation Parameters

	const string PRM_SPEED = "Speed";
	protected const string PRM_IS_DRON = "IsDron";

	#endregion

	public GameObject smokePrefab;
	public AudioClip dronSound; //도론 사운드 추가 (iOS12 이하 버그 대응)

	Animator animator;

	public AnimationCurve animCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public float speed = 2f;

	void Start()
	{
		animator = GetComponent<Animator>();
	}

	public IEnumerator Move(Vector3 srcPos, Vector3 dstPos)
	{
		animator.SetFloat(PRM_SPEED, 1f);
		transform.localRotation = Quaternion.AngleAxis(GetAngle(dstPos), Vector3.up);

		float startTime = Time.time;
		Vector3 moveDistance = dstPos - srcPos;
		float duration = moveDistance.magnitude / speed;
		while ((Time.time - startTime) < duration) {
			// The position is recomputed from srcPos every frame, so the curve maps the elapsed
			// fraction of time directly to the fraction of distance covered.
			transform.position = srcPos + moveDistance * animCurve.Evaluate((Time.time - startTime) / duration);
			yield return null;
		}

		transform.position = dstPos;

		animator.SetFloat(PRM_SPEED, 0f);
		transform.localRotation = Quaternion.AngleAxis(180f, Vector3.up);
	}

	public IEnumerator Dron()
	{
		animator.SetBool(PRM_IS_DRON, true);
		yield return new WaitForSeconds(2f);

		//도론 사운드 추가 (iOS12 이하 버그 대응)
		AudioManager.Play2DSound(dronSound);

		PoolManager.Pools["Particles"].Spawn(smokePrefab, transform.position, smokePrefab.transform.localRotation);
		yield return new WaitForSeconds(1f);

		gameObject.SetActive(false);
	}

	float GetAngle(Vector3 dstPos)
	{
		// Faces 90° when moving right along x, -90° when moving left, and 0° when x does not
		// change.
		float r = dstPos.x - transform.position.x;
		if (r > 0f) {
			return 90f;
		}
		else if (r < 0f) {
			return -90f;
		}

		return 0f;
	}

}
