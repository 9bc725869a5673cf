/*
 * Shows the pencil right of the card only when the card width is at most 14.
 */
using UnityEngine;

public class Pencil : MonoBehaviour
{
	void Start()
	{
		if (LevelManager.cardSize.x > 14)
		{
			gameObject.SetActive(false);
		}
		else
		{
			gameObject.SetActive(true);
			transform.position = new Vector3(LevelManager.cardSize.x / 2 + 1.5f, 0.01f, -1.5f);
		}
	}
}
