/*
 * Shows the stand only when the card width is at most 14.
 */
using UnityEngine;

public class Stand : MonoBehaviour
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
		}
	}
}
