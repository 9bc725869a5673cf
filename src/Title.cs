/*
 * Animates the title across the TitleCharContainer array. All containers first open their first
 * character. Once every container is idle, the title turns for 5 seconds, with even-indexed
 * containers stepping to the next character and odd-indexed ones to the previous. After that, the
 * default characters reopen one container at a time starting from 0. Containers report progress
 * through OnOpenedFirstChar and OnOpenedChar.
 */
using UnityEngine;
using System.Collections;


public class Title : MonoBehaviour {
	public TitleCharContainer[] containers;
	private bool isCanceling;
	private bool isTurning;
	public float animDuration = 2f;
	public AnimationCurve animCurve = AnimationCurve.Linear(0, 0, 1, 1);

	void Start() {
		StartCoroutine(OpenFirstTitle());
	}

	private IEnumerator OpenFirstTitle() {
		isCanceling = false;

		for(int conId = 0; conId < containers.Length; conId++) {
			containers[conId].OpenFirstChar(animDuration);
		}
		yield return null;
	}

	private IEnumerator TurnTitle() {
		yield return new WaitForSeconds(1);
		isTurning = true;

		for(int conId = 0; conId < containers.Length; conId++) {
			if(conId % 2 == 0) {
				containers[conId].OpenNextChar(animDuration);
			} else {
				containers[conId].OpenPreviousChar(animDuration);
			}
		}
		yield return new WaitForSeconds(5);

		isTurning = false;
		isCanceling = true;
	}

	private IEnumerator OpenTitle(int containerId) {
		if(containerId == 0) {
			yield return new WaitForSeconds(1);
		}

		containers[containerId].OpenDefaultChar(animDuration * 0.5f);
		yield return null;
	}

	/// <summary>
	/// A container counts as idle when its isOpeningOrClosing flag is clear.
	/// </summary>
	private bool IsAllContainersIdle() {
		for(int conId = 0; conId < containers.Length; conId++) {
			if(containers[conId].isOpeningOrClosing) return false;
		}
		return true;
	}

	public  void OnOpenedFirstChar(int containerId, int charId) {
		if(IsAllContainersIdle()) {
			StartCoroutine(TurnTitle());
		}
	}

	public void OnOpenedChar(int containerId, int charId) {
		if(isCanceling) {
			if(IsAllContainersIdle()) {
				isCanceling = false;
				StartCoroutine(OpenTitle(0));
			}
		} else if(isTurning) {
			// While turning, each container takes another step in its own direction as soon as its
			// last step has opened.
			if(containerId % 2 == 0) {
				containers[containerId].OpenNextChar(animDuration);
			} else {
				containers[containerId].OpenPreviousChar(animDuration);
			}
		} else {
			if(containerId + 1 < containers.Length) {
				StartCoroutine(OpenTitle(containerId + 1));
			}
		}
	}

	public void OnClosedChar(int containerId, int charId) {
	}
}
