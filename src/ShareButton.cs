/*
 * On start, shows androidSprite on the child object named "Image".
 */
using UnityEngine;
using UnityEngine.UI;

public class ShareButton : MonoBehaviour
{
	public Sprite iosSprite;
	public Sprite androidSprite;

	private void Start()
	{
		Image image = transform.FindChild("Image").GetComponent<Image>();

		image.sprite = androidSprite;
	}
}
