/*
 * Tags a panel button with its container id and an Upper or Lower type; locking it hides the
 * object.
 */
using UnityEngine;

public class PanelButton : MonoBehaviour {

	public enum PanelType{
		Upper,
		Lower
	}

	[HideInInspector]
	public int containerId;
	[HideInInspector]
	public PanelType type;

	public void SetLocked(bool locked){
		gameObject.SetActive(!locked);
	}

}
